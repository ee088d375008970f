/*
 * Holds a tree of groups and versioned items rooted in Papers, with XML load and save. Groups keep
 * their lists sorted case-insensitively by name by inserting after a scan from the end, and they
 * use null instead of an empty list. Parent links sit in a non-public field that XmlSerializer
 * skips. InitContent must therefore run on the root after loading or assembling a tree, before
 * Path, Root or parent-based lookups are used. Papers adds a version stamp and a separate,
 * binary-searched list of unused items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;

namespace Milelix.PaperLibrary {
	/// <summary>纸张版本</summary>
	public class PapersVersion {
		/// <summary>版本</summary>
		[XmlAttribute("Version")]
		public uint Version { get; set; }
		/// <summary>全局唯一标识符</summary>
		[XmlAttribute("GUID")]
		public string GUID { get; set; }

		/// <summary>初始化</summary>
		public void Init() {
			// IsValid needs a version above 0 and a non-empty GUID, which this satisfies.
			Version = 1;
			GUID = Guid.NewGuid().ToString();
			GUID = GUID.ToUpper();
		}

		/// <summary>自增</summary>
		public void Increase() {
			// At uint.MaxValue the counter restarts at 888 instead of wrapping to 0, which IsValid
			// would reject. Every increase also issues a new GUID.
			if(uint.MaxValue == Version) {
				Version = 888;
			}
			else {
				++Version;
			}
			GUID = Guid.NewGuid().ToString();
			GUID = GUID.ToUpper();
		}

		/// <summary>是否有效</summary>
		public bool IsValid { get { return Version > 0 && !string.IsNullOrEmpty(GUID); } }

		/// <summary>转换为字符串</summary>
		/// <returns>字符串</returns>
		public override string ToString() { return Version.ToString() + '|' + GUID; }

		/// <summary>克隆</summary>
		public PapersVersion Clone() { return MemberwiseClone() as PapersVersion; }
	}

	/// <summary>改变项目信息</summary>
	public class ChangedItemInfo {
		/// <summary>原项目</summary>
		public Item oldItem;
		/// <summary>原索引</summary>
		public int oldIndex;
		/// <summary>新项目</summary>
		public Item newItem;
		/// <summary>新索引</summary>
		public int newIndex;
	}

	/// <summary>基础类</summary>
	[Serializable]
	public abstract class Base : IComparable, IComparable<Base>, IDisposable {
		/// <summary>父组</summary>
		protected Group Parent;
		/// <summary>名称</summary>
		[XmlAttribute("Name")]
		public string Name { get; set; }

		// get、set
		/// <summary>获取父组</summary>
		public Group GetParent() { return Parent; }
		/// <summary>设置父组</summary>
		public void SetParent(Group parent) { Parent = parent; }

		// 根
		public Papers Root
		{
			get {
				// Walks up to the topmost group; the result is null if that group is not a Papers.
				if (null == Parent) return this as Papers;
				return Parent.Root;
			}
		}
		// 键
		public string Key { get { return Name.ToUpper(); } }

		// 克隆
		public Base Clone() { return MemberwiseClone() as Base; }
		// 比较
		public int CompareTo(object obj) {
			Base b = obj as Base;
			if (null == b) return 1;
			return CompareTo(b);
		}
		// 比较
		public int CompareTo(Base obj) {
			// Order is by name only, ignoring case. Because version plays no part, lookups can
			// probe with version 0.
			return String.Compare(Name, obj.Name, true);
		}

		// 转换为字符串
		public override string ToString() { return Name; }
		// 释放资源
		public void Dispose() {
			Parent = null;
		}

		// 有效的名称
		public static bool IsValidName(string name) {
			if (string.IsNullOrEmpty(name)) return false;
			// A backslash in a name would break the path format used by Path and PathFindGroup.
			return name.IndexOfAny(new char[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }) < 0;
		}
	}

	/// <summary>组</summary>
	[Serializable]
	public class Group : Base, IDisposable {
		/// <summary>构造</summary>
		public Group() { }
		/// <summary>构造</summary>
		/// <param name="name">名称</param>
		public Group(string name) { Name = name; }
		/// <summary>构造</summary>
		/// <param name="clone">克隆目标</param>
		public Group(Group clone) : this(clone.Name) { }

		/// <summary>组</summary>
		public List<Group> Groups { get; set; }
		/// <summary>项目</summary>
		public List<Item> Items { get; set; }

		// 存在内容
		public bool HasContent { get { return HasGroup || HasItem; } }

		#region Group - 组
		// 存在组
		public bool HasGroup { get { return null != Groups && Groups.Count > 0; } }
		// 组计数
		public int GroupCount { get { return (null == Groups) ? 0 : Groups.Count; } }
		// 第一个项目
		public Item FirstItem
		{
			get {
				// Searches depth-first: the group's own first item, or else the first item found
				// in its subgroups in order.
				if (HasItem) return Items[0];
				if(HasGroup) {
					Item i;
					foreach (Group g in Groups) {
						i = g.FirstItem;
						if(null != i) return i;
					}
				}
				return null;
			}
		}

		// 路径
		public string Path { get { return (null == Parent) ? string.Empty : (Parent.Path + Name + '\\'); } }
		// 直接显示的组
		public Group ShownRoot
		{
			get {
				if (HasItem) return this;
				// Skips down a chain of item-less groups that each have exactly one subgroup.
				if (HasGroup && 1 == Groups.Count) return Groups[0].ShownRoot;
				return this;
			}
		}

		// 组是否存在
		public bool IsGroupExist(string name) {
			return null != GetGroup(name);
		}

		// 获取组
		public Group GetGroup(string name) {
			if (string.IsNullOrEmpty(name)) return null;
			if (null == Groups) return null;
			foreach (Group group in Groups) {
				if(0 == string.Compare(group.Name, name, true)) return group;
			}
			return null;
		}
		// 添加组
		public int AddGroup(Group group) {
			if (null == group) return -1;

			if (null == Groups) Groups = new List<Group>();
			// Finds the last element that sorts at or before the new group and inserts after it.
			// This keeps a sorted list sorted and puts equal names after existing ones: adding B
			// to [A, C, D] stops at A and inserts at index 1. Duplicates are not rejected, and the
			// group is not removed from an earlier parent.
			int i = Groups.Count - 1;
			for (; i >= 0; i--) {
				if (Groups[i].CompareTo(group) <= 0) break;
			}
			++i;

			Groups.Insert(i, group);
			group.SetParent(this);
			return i;
		}
		// 更名组
		public int RenameGroup(Group group, string name) {
			if (null == group) return -1;
			if (!IsValidName(name)) return -1;
			if (null == Groups) return -1;
			int i;

			i = Groups.IndexOf(group);
			if (i < 0) return -1;
			if (group.Name == name) return i;
			// These checks use the old name. If the group already sorts out of order beside a
			// neighbour, only the name changes and the index stays.
			if (i > 0 && group.CompareTo(Groups[i - 1]) < 0) {
				group.Name = name;
				return i;
			}
			if (i+1 < Groups.Count && group.CompareTo(Groups[i + 1]) > 0) {
				group.Name = name;
				return i;
			}

			// Otherwise the group is re-added, so AddGroup places it by its new name.
			group.Name = name;
			DelGroup(group);
			return AddGroup(group);
		}
		// 删除组
		public bool DelGroup(Group group) {
			if (null == group) return false;
			if(null == Groups) return false;

			if(!Groups.Remove(group)) return false;
			group.SetParent(null);
			// An emptied list becomes null, keeping the null-means-empty convention; DelItem does
			// the same.
			if (0 >= Groups.Count) Groups = null;
			return true;
		}
		// 组移动等级
		public MoveFlag GroupMoveFlag(Group group) {
			MoveFlag flag = MoveFlag.None;
			if (null == group) return flag;
			if (null == Groups) return flag;
			int i = Groups.IndexOf(group);
			if (i < 0) return flag;
			if (i > 0) flag |= MoveFlag.Up;
			if (i < Groups.Count - 1) flag |= MoveFlag.Down;
			return flag;
		}
		// 上移组
		public bool MoveGroupUp(Group group) {
			if (null == group) return false;
			if (null == Groups) return false;
			int i = Groups.IndexOf(group);
			if (i <= 0) return false;
			// Manual moves can leave the list out of name order, and later AddGroup calls still
			// place by scanning from the end.
			Groups.RemoveAt(i);
			Groups.Insert(i - 1, group);
			return true;
		}
		// 下移组
		public bool MoveGroupDown(Group group) {
			if (null == group) return false;
			if (null == Groups) return false;
			int i = Groups.IndexOf(group);
			if (i < 0 || i >= Groups.Count - 1) return false;
			Groups.RemoveAt(i);
			Groups.Insert(i + 1, group);
			return true;
		}

		// 按路径查找组
		public Group PathFindGroup(string path) {
			int i;

			// An empty path names the root only when called on a Papers; on any other group it
			// yields null.
			if (string.IsNullOrEmpty(path)) {
				return this is Papers ? this : null;
			}

			// Splits at the first backslash and recurses, dropping a trailing backslash. For
			// example, "Office\Letters\" finds Office, then looks up "Letters\" inside it.
			i = path.IndexOf('\\');
			if (0 > i) return GetGroup(path);
			if(i >= path.Length - 1) {
				return GetGroup(path.Substring(0, path.Length - 1));
			}

			Group group = GetGroup(path.Substring(0, i));
			if (null == group) return null;
			return group.PathFindGroup(path.Substring(i + 1));
		}
		#endregion

		#region Item - 项目
		// 存在项目
		public bool HasItem { get { return null != Items && Items.Count > 0; } }
		// 项目计数
		public int ItemCount { get { return (null == Items) ? 0 : Items.Count; } }

		// 项目是否存在
		public bool IsItemExist(string name) {
			return null != GetItem(name);
		}

		// 获取项目
		public Item GetItem(string name) {
			if (string.IsNullOrEmpty(name)) return null;
			if (null == Items) return null;
			foreach (Item item in Items) {
				if(0 == string.Compare(item.Name, name, true)) return item;
			}
			return null;
		}
		// 添加项目
		public int AddItem(Item item) {
			if (null == item) return -1;

			if (null == Items) Items = new List<Item>();
			int i = Items.Count - 1;
			for (; i >= 0; i--) {
				if (Items[i].CompareTo(item) <= 0) break;
			}
			++i;

			Items.Insert(i, item);
			item.SetParent(this);
			return i;
		}
		// 更改项目
		public void ChangeItems(string oldName, Item newItem, List<ChangedItemInfo> changedList) {
			// Every item named oldName in this group and all its subgroups is replaced by its own
			// copy of newItem. changedList must not be null, and it gets one entry per
			// replacement.
			var item = GetItem(oldName);
			if(null != item) {
				var oldIndex = Items.IndexOf(item);
				newItem = new Item(newItem);
				int newIndex;
				// When the name changes and the old item sits in order with its neighbours, the
				// copy is re-added at its sorted place. Otherwise it overwrites the old slot and
				// keeps its index.
				if (newItem.Name != oldName && (oldIndex <= 0 || item.CompareTo(Items[oldIndex - 1]) >= 0) &&
					(oldIndex + 1 >= Items.Count || item.CompareTo(Items[oldIndex + 1]) <= 0)
				) {
					DelItem(item);
					newIndex = AddItem(newItem);
				}
				else {
					Items[oldIndex] = newItem;
					newIndex = oldIndex;
				}
				item.SetParent(null);
				newItem.SetParent(this);

				var info = new ChangedItemInfo();
				info.oldIndex = oldIndex;
				info.oldItem = item;
				info.newIndex = newIndex;
				info.newItem = newItem;
				changedList.Add(info);
			}
			if(HasGroup) {
				foreach (var group in Groups) {
					group.ChangeItems(oldName, newItem, changedList);
				}
			}
		}
		// 删除项目
		public bool DelItem(Item item) {
			if (null == item) return false;
			if (null == Items) return false;
			if (!Items.Remove(item)) return false;
			item.SetParent(null);
			if (0 >= Items.Count) Items = null;
			return true;
		}
		// 项目移动等级
		public MoveFlag ItemMoveFlag(Item item) {
			MoveFlag flag = MoveFlag.None;
			if (null == item) return flag;
			if (null == Items) return flag;
			int i = Items.IndexOf(item);
			if (i < 0) return flag;
			if (i > 0) flag |= MoveFlag.Up;
			if (i < Items.Count - 1) flag |= MoveFlag.Down;
			return flag;
		}
		// 上移项目
		public bool MoveItemUp(Item item) {
			if (null == item) return false;
			if (null == Items) return false;
			int i = Items.IndexOf(item);
			if (i <= 0) return false;
			Items.RemoveAt(i);
			Items.Insert(i - 1, item);
			return true;
		}
		// 下移项目
		public bool MoveItemDown(Item item) {
			if (null == item) return false;
			if (null == Items) return false;
			int i = Items.IndexOf(item);
			if (i < 0 || i >= Items.Count - 1) return false;
			Items.RemoveAt(i);
			Items.Insert(i + 1, item);
			return true;
		}

		// 查找项目
		public Item PathFindItem(string path) {
			int i;

			if (string.IsNullOrEmpty(path)) return null;
			// Splits at the last backslash into a group path and an item name, so "Office\A4"
			// finds group Office, then item A4. A lone leading backslash means an item of this
			// group.
			i = path.LastIndexOf('\\');
			if (0 > i) return GetItem(path);
			if (0 == i) return GetItem(path.Substring(1));

			Group group = PathFindGroup(path.Substring(0,i));
			if (null == group) return null;
			return group.GetItem(path.Substring(i + 1));
		}
		// 查找纸张
		public Item FindItem(string name) {
			Item item = GetItem(name);
			if (null != item) return item;
			if(HasGroup) {
				foreach (Group gp in Groups) {
					item = gp.FindItem(name);
					if (null != item) return item;
				}
			}
			return null;
		}
		#endregion

		// 更新后端
		public void InitContent(Group parent) {
			// Sets parent links for the whole subtree; the root is called with null.
			SetParent(parent);
			if(null != Groups) {
				foreach (Group gp in Groups) {
					gp.InitContent(this);
				}
			}
			if (null != Items) {
				foreach (Item it in Items) {
					it.InitContent(this);
				}
			}
		}

		// 获取单纯名称
		public static string GetPathName(string name) {
			if (string.IsNullOrEmpty(name)) return name;
			// For example, "Office\A4" gives "A4", while a name ending in a backslash gives an
			// empty string.
			int i = name.LastIndexOf('\\');
			if (i >= 0) name = name.Substring(i + 1);
			return name;
		}

		// 获取项目映射
		protected void GetItemMap(Dictionary<string, Item> itemMap) {
			if(HasItem) {
				foreach (Item i in Items) {
					// The first item met with each upper-cased name wins, own items before
					// subgroups.
					if(!itemMap.ContainsKey(i.Key)) {
						itemMap[i.Key] = i;
					}
				}
			}
			if(HasGroup) {
				foreach (Group grp in Groups) {
					grp.GetItemMap(itemMap);
				}
			}
		}

		// 释放资源
		public new void Dispose() {
			// Declared with new, so a call through a Base reference runs only Base.Dispose. Group
			// re-lists IDisposable, so calls through that interface reach this recursive version.
			base.Dispose();
			if(null != Groups) {
				foreach (Group grp in Groups) {
					grp.Dispose();
				}
				Groups = null;
			}
			if(null != Items) {
				foreach (Item it in Items) {
					it.Dispose();
				}
				Items = null;
			}
		}
	}

	/// <summary>纸张</summary>
	[Serializable]
	public class Papers : Group {
		/// <summary>纸张版本</summary>
		public PapersVersion Version = new PapersVersion();

		/// <summary>未使用项目</summary>
		public List<Item> UnusedItems;

		// 转换为字符串
		public override string ToString() { return string.Format("{0} - {1}", Name, Version.Version); }

		/// <summary>保存</summary>
		/// <param name="info">目标纸张</param>
		/// <param name="fileName">文件名</param>
		/// <returns>是否成功</returns>
		public static bool Save(Papers info, string fileName) {
			if(null == info) return false;
			return info.Save(fileName);
		}
		/// <summary>保存</summary>
		/// <param name="fileName">文件名</param>
		/// <returns>是否成功</returns>
		public bool Save(string fileName) {
			try {
				var data = new PapersData();
				data.Data = this;
				// Any exception, including file errors, is reported as false.
				var xs = new XmlSerializer(typeof(PapersData), new Type[] { typeof(Papers), typeof(Item) });
				using(FileStream fs = File.Create(fileName)) {
					xs.Serialize(fs, data);
				}
				return true;
			}
			catch(Exception) {
				return false;
			}
		}

		/// <summary>加载</summary>
		/// <param name="fileName">文件名</param>
		/// <returns>纸张</returns>
		public static Papers Load(string fileName) {
			try {
				var xs = new XmlSerializer(typeof(PapersData), new Type[] { typeof(Papers), typeof(Item) });
				PapersData data;
				using(FileStream fs = File.OpenRead(fileName)) {
					data = xs.Deserialize(fs) as PapersData;
				}
				// Parent links are not serialized and are rebuilt here. Missing data and any
				// exception both yield null.
				if (null == data || null == data.Data) return null;
				data.Data.InitContent(null);
				return data.Data;
			}
			catch(Exception) {
				return null;
			}
		}

		public Dictionary<string, Item> GetItemMap() {
			var itemMap = new Dictionary<string, Item>();
			base.GetItemMap(itemMap);
			return itemMap;
		}

		public bool ChangeItems(string oldName, Item newItem, out List<ChangedItemInfo> changedList) {
			// If tree items were replaced, both names leave the unused list. Otherwise oldName is
			// removed from it and newItem is added or updated there. The result is true if either
			// the tree or the unused list changed.
			changedList = new List<ChangedItemInfo>();
			ChangeItems(oldName, newItem, changedList);
			bool changed = changedList.Count > 0;
			if (changed) {
				DelUnusedItem(oldName);
				DelUnusedItem(newItem.Name);
			}
			else {
				if (DelUnusedItem(oldName)) changed = true;
				if (AddUnusedItem(newItem)) changed = true;
			}
			return changed;
		}

		/// <summary>存在未使用项目</summary>
		public bool HasUnusedItem { get { return null != UnusedItems && UnusedItems.Count > 0; } }
		/// <summary>获取未使用项目</summary>
		public Item GetUnusedItem(string name) {
			int i = GetUnusedItemIndex(new Item(name, 0));
			if (i < 0) return null;
			return UnusedItems[i];
		}
		/// <summary>添加未使用项</summary>
		public bool AddUnusedItem(Item item) {
			int i = GetUnusedItemIndex(item);
			if (i < 0) {
				if (null == UnusedItems) UnusedItems = new List<Item>();
				// A failed BinarySearch returns the complement of the insertion point, so -i-1
				// recovers it: -3 means insert at 2. The -1 returned for an empty list gives 0.
				i = -i -1;
				UnusedItems.Insert(i, new Item(item));
			}
			else {
				// An entry with the same version is left as it is; a different version is replaced
				// by a copy.
				if (UnusedItems[i].Version == item.Version) return false;
				UnusedItems[i] = new Item(item);
			}
			return true;
		}
		/// <summary>删除未使用项</summary>
		public bool DelUnusedItem(string name) {
			int i = GetUnusedItemIndex(new Item(name, 0));
			if (i < 0) return false;
			UnusedItems.RemoveAt(i);
			return true;
		}
		// 获取未使用项目的索引
		protected int GetUnusedItemIndex(Item item) {
			if(!HasUnusedItem) return -1;
			return UnusedItems.BinarySearch(item, new ItemComparer());
		}

		/// <summary>存在项目</summary>
		public static bool IsItemExist(List<Item> items, string name) {
			if (null == items) return false;
			// The list must be sorted by case-insensitive name for this binary search to work.
			return items.BinarySearch(new Item(name, 0), new ItemComparer()) >= 0;
		}
		/// <summary>存在项目</summary>
		public static bool IsItemExist(List<Item> items, Item item) {
			if (null == items || null == item) return false;
			return items.BinarySearch(item, new ItemComparer()) >= 0;
		}

		/// <summary>序列化数据</summary>
		[Serializable]
		[XmlRoot("a")]
		public class PapersData {
			/// <summary>纸张</summary>
			[XmlElement("Papers")]
			public Papers Data;
		}
	}
	/// <summary>项目比较器</summary>
	public class ItemComparer : IComparer<Item> {
		public int Compare(Item x, Item y) {
			// A null x sorts before a non-null y and equals a null y.
			if(null == x) {
				if(null != y) return -1;
				return 0;
			}
			return x.CompareTo(y);
		}
	}

	/// <summary>项目</summary>
	[Serializable]
	public class Item : Base {
		/// <summary>构造</summary>
		public Item() { }
		/// <summary>构造</summary>
		/// <param name="name">名称</param>
		/// <param name="version">版本</param>
		public Item(string name, uint version) {
			Name = name;
			Version = version;
		}
		/// <summary>构造</summary>
		/// <param name="name">名称</param>
		/// <param name="version">版本</param>
		/// <param name="parent">父组</param>
		public Item(string name, uint version, Group parent) : this(name, version) { SetParent(parent); }
		/// <summary>
		/// Copies only name and version, not the parent.
		/// </summary>
		public Item(Item clone) : this(clone.Name, clone.Version) { }

		/// <summary>版本</summary>
		[XmlAttribute("Version")]
		public uint Version { get; set; }

		// 路径
		public string Path { get { return ((null == Parent) ? string.Empty : Parent.Path) + Name; } }

		/// <summary>转换为字符串</summary>
		/// <returns>字符串</returns>
		public override string ToString() { return string.Format("{0} - {1}", Name, Version); }

		/// <summary>初始化后端</summary>
		/// <param name="parent">父项目</param>
		public void InitContent(Group parent) {
			SetParent(parent);
		}
	}
}
