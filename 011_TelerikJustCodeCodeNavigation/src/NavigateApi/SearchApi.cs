/*
 * Holds the format strings and labels of the inheritance searches, and a popup component that
 * shows a search result through the host of its UI process. Init must run before Show, because
 * Show reads the host from the stored process. A null host makes Show do nothing.
 */
using System.Collections.Generic;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Compontents;
using Telerik.JustCode.CommonLanguageModel.Data;

namespace Telerik.JustCode.CodeNavigation.NavigateApi
{
    /// <summary>The titles and marker descriptions of the navigation searches.</summary>
    public static class SearchApiSRL
    {
        /// <summary>
        /// Each title format has one placeholder, which Show fills with the root entity's name. For
        /// example, "Methods Overriding '{0}'" with a root named Foo gives "Methods Overriding
        /// 'Foo'".
        /// </summary>
        public const string OverriddenMethodsTitle = "Overridden Methods of '{0}'";
        public const string OverriddenPropertiesTitle = "Overridden Properties of '{0}'";
        public const string MethodsOverridingTitle = "Methods Overriding '{0}'";
        public const string PropertiesOverridingTitle = "Properties Overriding '{0}'";
        public const string ShowBaseTypes = "Show base types";
        public const string ShowInheritors = "Show inheritors";
        public const string ShowOverriddenMembers = "Show overridden members";
        public const string ShowOverridingMemebers = "Show overriding members";
    }

    /// <summary>The popup of a navigation search: a title, the searched element and the tree of found ones.</summary>
    public class SearchApiPopup : IUIProcessComponent
    {
        private UIProcess uiProcess;

        public void Init(UIProcess uiProcess)
        {
            this.uiProcess = uiProcess;
        }

        public void Show(string titleFormat, FileModel fileModel, CodeSpan location, SourceEntity root, List<SourceEntity> items)
        {
            var host = this.uiProcess.Host;
            if (host != null)
            {
                host.ShowPopup(string.Format(titleFormat, root.Name), fileModel.FilePath, location, root, items);
            }
        }
    }
}
