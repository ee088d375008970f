/*
 * Loads a named type from an assembly file by reflection and keeps the assembly and type in
 * fields. Later calls use that stored type to create instances, invoke public methods by name, and
 * attach or detach event handlers. LoadType must succeed first: while type is null every other
 * method returns null or false. Most failures come back as null or false instead of being thrown.
 */
using System;
using System.Reflection;

namespace Beldator.Utilities
{
    /// <summary>
    /// Load a Type from the assembly
    /// </summary>
    public class DZUtilityAssembly
    {
        /// <summary>
        /// A successful LoadType replaces both fields, and a failed lookup or load clears both.
        /// Empty arguments return before either is touched, so a type loaded earlier stays in use.
        /// </summary>
        protected Assembly assembly;
        protected Type type;

        public DZUtilityAssembly()
        {
        }

        public DZUtilityAssembly(string fromFile, string typeName)
        {
            // The bool result is dropped, so a failed load shows up later as null or false from
            // the other methods.
            LoadType(fromFile, typeName);
        }

        /// <summary>
        /// Load a Type from the assembly
        /// </summary>
        /// <param name="fromFile">Assembly file name</param>
        /// <param name="typeName">Type name of Assembly</param>
        public bool LoadType(string fromFile, string typeName)
        {
            if (String.IsNullOrEmpty(fromFile))
            {
                return false;
            }
            if (String.IsNullOrEmpty(typeName))
            {
                return false;
            }
            try
            {
                this.assembly = Assembly.LoadFrom(fromFile);
                if (this.assembly == null)
                {
                    return false;
                }
                // Assembly.GetType expects the namespace-qualified name and returns null, not an
                // exception, when nothing matches.
                this.type = this.assembly.GetType(typeName);
                if (this.type == null)
                {
                    this.assembly = null;
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                this.assembly = null;
                this.type = null;
                return false;
            }
        }
        /// <summary>
        /// 创建一个实例
        /// </summary>
        public object CreateInstance()
        {
            if (this.type == null)
            {
                return null;
            }
            try
            {
                return Activator.CreateInstance(this.type);
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// 执行一个方法，返回一个值
        /// </summary>
        public object MethodInvoke(object obj, string methodName, params object[] parameters)
        {
            if (this.type == null)
            {
                return null;
            }
            if (obj == null)
            {
                return null;
            }
            try
            {
                // GetMethod by name alone sees only public methods and throws when the name is
                // overloaded; the catch turns that into null. The caller gets the same null from a
                // void method, a missing method or an exception inside the invoked method.
                MethodInfo mi = this.type.GetMethod(methodName);
                if (mi == null)
                {
                    return null;
                }
                return mi.Invoke(obj, parameters);
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// 执行一个方法，传入一个NULL参数，返回一个值
        /// </summary>
        public object MethodInvokeNull(object obj, string methodName)
        {
            // new object[1] is an array holding one null, so the target method must take exactly
            // one parameter, and that parameter receives null.
            return this.MethodInvoke(obj, methodName, new object[1]);
        }
        /// <summary>
        /// 给一个对象添加消息运行函数
        /// </summary>
        public bool AddEventHandler(object obj, string eventName, object target, string methodName)
        {
            if (this.type == null)
            {
                return false;
            }
            if (obj == null)
            {
                return false;
            }
            // Unlike the methods above, there is no catch here, so an exception from building or
            // attaching the delegate reaches the caller.
            EventInfo ei = this.type.GetEvent(eventName);
            if (ei == null)
            {
                return false;
            }
            // methodName is looked up on target, and its signature must match the event's handler
            // type for the bind to work.
            Delegate method = Delegate.CreateDelegate(ei.EventHandlerType, target, methodName);
            if (method == null)
            {
                return false;
            }
            ei.AddEventHandler(obj, method);
            return true;
        }
        /// <summary>
        /// 给一个对象移除消息运行函数
        /// </summary>
        public bool RemoveEventHandler(object obj, string eventName, object target, string methodName)
        {
            if (this.type == null)
            {
                return false;
            }
            if (obj == null)
            {
                return false;
            }
            EventInfo ei = this.type.GetEvent(eventName);
            if (ei == null)
            {
                return false;
            }
            // Removal needs a delegate equal to the one that was added, which holds when the same
            // target and methodName are passed.
            Delegate method = Delegate.CreateDelegate(ei.EventHandlerType, target, methodName);
            if (method == null)
            {
                return false;
            }
            ei.RemoveEventHandler(obj, method);
            return true;
        }
    }
}
