/*
 * Describes a target device's horizontal and vertical resolution and whether it prints in
 * landscape, and reports changes to a subscribed control. A notification goes out, with Owner as
 * the sender, only when an Owner is set, handlers exist and the scaler is unlocked. Any change
 * that cannot be sent is remembered, and Unlock sends it as one empty-name notification.
 * GetVisualResolution swaps the two resolutions when the reference visual's rotation and
 * IsLandscape disagree.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Milelix.PixelAlignControl
{
    /// <summary>
    /// 像素对齐的绘图设备缩放比例。
    /// </summary>
    public class PixelAlignScaler : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// This shared instance is 96 by 96 and portrait, with no Owner, so it never sends
        /// notifications.
        /// </summary>
        public static PixelAlignScaler Default = new PixelAlignScaler();
        public Size GetVisualResolution(Visual reference)
        {
            // When both resolutions are equal, orientation cannot change the result, so the
            // transform lookup is skipped.
            if (HorizontalResolution == VerticalResolution)
                return new Size(HorizontalResolution, VerticalResolution);

            //获得视觉对象的方向
            bool isVisualLandscape = false;
            Transform transform = VisualTreeHelper.GetTransform(reference);
            if (transform != null)
            {
                // Only the visual's own transform is examined: either a RotateTransform itself, or
                // the first RotateTransform directly inside a TransformGroup; nested groups are
                // not searched.
                RotateTransform rotateTransform = (transform as RotateTransform);
                if (rotateTransform == null)
                {
                    if (transform is TransformGroup)
                    {
                        foreach (Transform tr in (transform as TransformGroup).Children)
                        {
                            if (tr is RotateTransform)
                            {
                                rotateTransform = (tr as RotateTransform);
                                break;
                            }
                        }
                    }
                }

                if (rotateTransform != null)
                {
                    // Rounds to the nearest whole degree within 0 to 359, so 89.6 counts as 90,
                    // 270.4 and -90 as 270 and 450 as 90; any other angle counts as unrotated.
                    int angle = ((int)Math.Floor(rotateTransform.Angle + 0.5) % 360 + 360) % 360;
                    if (angle == 90 || angle == 270)
                        isVisualLandscape = true;
                }
            }

            // Example: with H 300, V 600 and IsLandscape false on a visual rotated 90 degrees, the
            // flags differ, so the result is 600 by 300.
            if (isVisualLandscape == IsLandscape)
                return new Size(HorizontalResolution, VerticalResolution);
            else
                return new Size(VerticalResolution, HorizontalResolution);
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Description("水平方向分辨率。")]
        public double HorizontalResolution
        {
            get
            {
                return _horizontalResolution;
            }
            set
            {
                // Assigning the current value sends nothing.
                if (_horizontalResolution == value)
                    return;
                _horizontalResolution = value;
                InvokePropertyChanged("HorizontalResolution");
            }
        }
        /// <summary>
        /// 96 per inch matches WPF's device-independent unit, so a default scaler maps one unit to
        /// one pixel.
        /// </summary>
        protected double _horizontalResolution = 96;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Description("垂直方向分辨率。")]
        public double VerticalResolution
        {
            get
            {
                return _verticalResolution;
            }
            set
            {
                if (_verticalResolution == value)
                    return;
                _verticalResolution = value;
                InvokePropertyChanged("VerticalResolution");
            }
        }
        protected double _verticalResolution = 96;


        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Description("是否是水平打印？")]
        public bool IsLandscape
        {
            get
            {
                return _isLandscape;
            }
            set
            {
                if (_isLandscape == value)
                    return;
                _isLandscape = value;
                InvokePropertyChanged("IsLandscape");
            }
        }

        protected bool _isLandscape;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object Owner { get; protected set; }

        public PixelAlignScaler()
        {
        }
        /// <summary>
        /// 需要给出Owner因为要用此对象的属性通知，通知属性更改对象。
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="horizontalResolution"></param>
        /// <param name="verticalResolution"></param>
        /// <param name="isLandscape"></param>
        public PixelAlignScaler(object owner, double horizontalResolution, double verticalResolution, bool isLandscape)
        {
            // These setters run before Owner is assigned, so any value that differs from its
            // default only sets the pending-change flag, and a later Unlock sends one
            // notification.
            HorizontalResolution = horizontalResolution;
            VerticalResolution = verticalResolution;
            IsLandscape = isLandscape;

            Owner = owner;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void AddPropertyChangedHandler(PropertyChangedEventHandler handler)
        {
            // Handlers are added or removed only when an Owner exists, so a scaler built with the
            // parameterless constructor never reaches a control.
            if (Owner != null)
                PropertyChanged += handler;
        }
        public void RemovePropertyChangedHandler(PropertyChangedEventHandler handler)
        {
            if (Owner != null)
                PropertyChanged -= handler;
        }

        public void InvokePropertyChanged(string propertyName)
        {
            // The change is flagged whenever it cannot be sent, whether for lack of handlers, lack
            // of an Owner, or a lock.
            if (PropertyChanged != null && Owner != null && IsLocked == false)
                PropertyChanged(Owner, new PropertyChangedEventArgs(propertyName));
            else
                _isChanged = true;
        }

        /// <summary>
        /// 锁定修改通知
        /// </summary>
        public void Lock()
        {
            _isLocked = true;
        }

        /// <summary>
        /// 解锁修改通知
        /// </summary>
        public void Unlock()
        {
            _isLocked = false;

            if (_isChanged)
            {
                _isChanged = false;
                // The flag is cleared first, and this send sets it again if it still cannot go
                // out. The empty name tells subscribers that any property may have changed.
                InvokePropertyChanged(string.Empty);
            }
        }

        protected bool _isLocked;
        protected bool _isChanged;

        /// <summary>
        /// 属性修改通知是否被锁定
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Description("属性修改通知是否被锁定？")]
        public bool IsLocked
        {
            get
            {
                return _isLocked;
            }
        }

        public void Dispose()
        {
            // After this call Add does nothing and later changes are only flagged.
            Owner = null;
            PropertyChanged = null;
        }
    }
}
