namespace fmloader.Properties
{
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        /// <summary>
        ///   Возврат кэшированного экземпляра ResourceManager, используемого этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("fmloader.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static System.IO.UnmanagedMemoryStream _10
        {
            get
            {
                return ResourceManager.GetStream("10", resourceCulture);
            }
        }

        internal static System.IO.UnmanagedMemoryStream _100
        {
            get
            {
                return ResourceManager.GetStream("100", resourceCulture);
            }
        }

        internal static System.IO.UnmanagedMemoryStream _20
        {
            get
            {
                return ResourceManager.GetStream("20", resourceCulture);
            }
        }

        internal static System.IO.UnmanagedMemoryStream _30
        {
            get
            {
                return ResourceManager.GetStream("30", resourceCulture);
            }
        }

        internal static System.IO.UnmanagedMemoryStream _40
        {
            get
            {
                return ResourceManager.GetStream("40", resourceCulture);
            }
        }

        internal static System.IO.UnmanagedMemoryStream _50
        {
            get
            {
                return ResourceManager.GetStream("50", resourceCulture);
            }
        }

        internal static System.IO.UnmanagedMemoryStream _60
        {
            get
            {
                return ResourceManager.GetStream("60", resourceCulture);
            }
        }

        internal static System.IO.UnmanagedMemoryStream _70
        {
            get
            {
                return ResourceManager.GetStream("70", resourceCulture);
            }
        }

        internal static System.IO.UnmanagedMemoryStream _80
        {
            get
            {
                return ResourceManager.GetStream("80", resourceCulture);
            }
        }

        internal static System.IO.UnmanagedMemoryStream _90
        {
            get
            {
                return ResourceManager.GetStream("90", resourceCulture);
            }
        }

        internal static System.IO.UnmanagedMemoryStream bearbeiten
        {
            get
            {
                return ResourceManager.GetStream("bearbeiten", resourceCulture);
            }
        }

        internal static System.IO.UnmanagedMemoryStream err
        {
            get
            {
                return ResourceManager.GetStream("err", resourceCulture);
            }
        }

        internal static System.IO.UnmanagedMemoryStream load
        {
            get
            {
                return ResourceManager.GetStream("load", resourceCulture);
            }
        }
    }
}
