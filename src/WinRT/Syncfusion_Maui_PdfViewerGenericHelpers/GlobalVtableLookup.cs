/*
 * Registers two type-keyed lookups with the WinRT ComWrappers support so that a fixed set of
 * managed types can be handed to WinRT as COM objects. Both lookups match the type's full name
 * from Type.ToString() against hard-coded lists. One returns the COM interface entries (an IID
 * plus a vtable pointer) that the object's wrapper exposes. The other returns the WinRT interface
 * name reported as the object's runtime class. Both switches list the same type names, with paired
 * answers, and return null for any other type.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;
using System.Runtime.CompilerServices;
using WinRT;
using WinRT.Interop;

namespace WinRT.Syncfusion_Maui_PdfViewerGenericHelpers
{
    internal static class GlobalVtableLookup
    {
        /// <summary>
        /// The runtime calls a ModuleInitializer method once when the assembly loads, before any
        /// other code in it runs, so both lookups are registered before this module's objects can
        /// be marshaled.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void InitializeGlobalVtableLookup()
        {
            // The two registrations do not depend on each other; each callback takes a Type and
            // answers only for the names it lists.
            ComWrappersSupport.RegisterTypeComInterfaceEntriesLookup(LookupVtableEntries);
            ComWrappersSupport.RegisterTypeRuntimeClassNameLookup(LookupRuntimeClassName);
        }

        private static ComWrappers.ComInterfaceEntry[] LookupVtableEntries(Type type)
        {
            // Type.ToString() gives the namespace-qualified name, and for a closed generic it
            // appends the arity and type arguments. For example, ReadOnlyCollection<IView> becomes
            // "System.Collections.ObjectModel.ReadOnlyCollection`1[Microsoft.Maui.IView]", so
            // ReadOnlyCollection<object> would not match.
            var name = type.ToString();
            switch(name)
            {
                // Streams expose only IDisposable, and the name lookup reports these objects as
                // IClosable.
                case "System.IO.Stream":
                case "System.IO.MemoryStream":
                    return new ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry
                        {
                            IID = global::ABI.System.IDisposableMethods.IID,
                            Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr
                        },
                    };
                // These views and sources expose only INotifyPropertyChanged, so WinRT can
                // subscribe to their property changes but cannot enumerate them.
                case "Syncfusion.Maui.Core.Annotations.InkEraserView":
                case "Syncfusion.Maui.TabView.SfTabView":
                case "Microsoft.Maui.Controls.Border":
                case "Microsoft.Maui.Controls.FileImageSource":
                case "Microsoft.Maui.Controls.Frame":
                case "Microsoft.Maui.Controls.Image":
                case "Microsoft.Maui.Controls.Label":
                case "Microsoft.Maui.Controls.ScrollView":
                case "Microsoft.Maui.Controls.Shapes.Line":
                case "Microsoft.Maui.Controls.Shapes.Path":
                case "Microsoft.Maui.Controls.View":
                case "Microsoft.Maui.Controls.ViewCell":
                    return new ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry
                        {
                            IID = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.IID,
                            Vtable = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.AbiToProjectionVftablePtr
                        },
                    };
                // Layout-like and toolbar types get a second entry, IEnumerable, next to
                // INotifyPropertyChanged. Their runtime class name still reports only
                // INotifyPropertyChanged.
                case "Syncfusion.Maui.Core.Annotations.InkDrawableView":
                case "Syncfusion.Maui.Core.Annotations.InteractiveGraphicsView":
                case "Syncfusion.Maui.Core.Internals.SfOverlayToolbar":
                case "Syncfusion.Maui.Core.Internals.SfToolbar":
                case "Syncfusion.Maui.Core.SfTextInputLayout":
                case "Microsoft.Maui.Controls.Grid":
                case "Microsoft.Maui.Controls.VerticalStackLayout":
                    return new ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry
                        {
                            IID = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.IID,
                            Vtable = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.AbiToProjectionVftablePtr
                        },
                        new ComWrappers.ComInterfaceEntry
                        {
                            IID = global::ABI.System.Collections.IEnumerableMethods.IID,
                            Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr
                        },
                    };
                // The two read-only lists expose IList and also IEnumerable, which matches the
                // IBindableVector name returned for them below. A ReadOnlyCollection of any
                // element type other than IView falls through to null.
                case "System.Collections.Specialized.SingleItemReadOnlyList":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[Microsoft.Maui.IView]":
                    return new ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry
                        {
                            IID = global::ABI.System.Collections.IListMethods.IID,
                            Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr
                        },
                        new ComWrappers.ComInterfaceEntry
                        {
                            IID = global::ABI.System.Collections.IEnumerableMethods.IID,
                            Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr
                        },
                    };
                // A Command exposes ICommand alone, which lets WinRT query its execute state and
                // invoke it.
                case "Microsoft.Maui.Controls.Command":
                    return new ComWrappers.ComInterfaceEntry[]
                    {
                        new ComWrappers.ComInterfaceEntry
                        {
                            IID = global::ABI.System.Windows.Input.ICommandMethods.IID,
                            Vtable = global::ABI.System.Windows.Input.ICommandMethods.AbiToProjectionVftablePtr
                        },
                    };
            }
            // Null means this lookup supplies no interface entries for an unlisted type. The name
            // lookup below also returns null for the same types.
            return null;
        }

        /// <summary>
        /// For each listed type, this returns the WinRT name of the interface its entries above are
        /// built around. For example, MemoryStream maps to IDisposable entries and the name
        /// IClosable, and Grid maps to INotifyPropertyChanged and IEnumerable entries and the name
        /// INotifyPropertyChanged.
        /// </summary>
        private static string LookupRuntimeClassName(Type type)
        {
            var name = type.ToString();
            switch(name)
            {
                case "System.IO.Stream":
                case "System.IO.MemoryStream":
                    return "Windows.Foundation.IClosable";
                case "Syncfusion.Maui.Core.Annotations.InkDrawableView":
                case "Syncfusion.Maui.Core.Annotations.InkEraserView":
                case "Syncfusion.Maui.Core.Annotations.InteractiveGraphicsView":
                case "Syncfusion.Maui.Core.Internals.SfOverlayToolbar":
                case "Syncfusion.Maui.Core.Internals.SfToolbar":
                case "Syncfusion.Maui.Core.SfTextInputLayout":
                case "Syncfusion.Maui.TabView.SfTabView":
                case "Microsoft.Maui.Controls.Border":
                case "Microsoft.Maui.Controls.FileImageSource":
                case "Microsoft.Maui.Controls.Frame":
                case "Microsoft.Maui.Controls.Grid":
                case "Microsoft.Maui.Controls.Image":
                case "Microsoft.Maui.Controls.Label":
                case "Microsoft.Maui.Controls.ScrollView":
                case "Microsoft.Maui.Controls.Shapes.Line":
                case "Microsoft.Maui.Controls.Shapes.Path":
                case "Microsoft.Maui.Controls.VerticalStackLayout":
                case "Microsoft.Maui.Controls.View":
                case "Microsoft.Maui.Controls.ViewCell":
                    return "Microsoft.UI.Xaml.Data.INotifyPropertyChanged";
                case "System.Collections.Specialized.SingleItemReadOnlyList":
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[Microsoft.Maui.IView]":
                    return "Microsoft.UI.Xaml.Interop.IBindableVector";
                case "Microsoft.Maui.Controls.Command":
                    return "Microsoft.UI.Xaml.Input.ICommand";
            }
            // Unlisted types, including generic instances with other type arguments, get no
            // runtime class name from this lookup.
            return null;
        }
    }
}
