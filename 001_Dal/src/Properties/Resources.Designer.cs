namespace Dal.Properties
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Resources;
    using System.Runtime.CompilerServices;

    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), DebuggerNonUserCode]
    internal class Resources
    {
        private static CultureInfo resourceCulture;
        private static System.Resources.ResourceManager resourceMan;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => 
                resourceCulture;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                resourceCulture = value;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new System.Resources.ResourceManager("Dal.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap Bitmap
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("__", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap BitmapAlt
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("__0", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap Bitmap0
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("_0", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap Bitmap1
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("_1", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap Bitmap2
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("_2", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap Bitmap3
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("_3", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap Bitmap4
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("_4", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap Bitmap5
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("_5", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap Bitmap6
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("_6", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap Bitmap7
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("_7", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap Bitmap8
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("_8", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap Bitmap9
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("_9", resourceCulture);
            }
        }
    }
}
