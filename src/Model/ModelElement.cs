/*
 * Wraps an EA element, optionally together with its package, as an observable, selectable item. It
 * renders the element as a one-line description that includes its toolbox version tag, or a fixed
 * migration label when neither an element nor a package is set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Toolbox.Core.Helpers;
using EA;

namespace GSCAMToolbox.Model
{
    public class ModelElement : ObservableObject
    {
        public ModelElement()
        {
        }

        public ModelElement(Element element)
        {
            Element = element;
            Name = element.Name;
        }

        public ModelElement(Element element, Package package)
        {
            Element = element;
            Package = package;
            Name = element.Name;
        }

        /// <summary>
        /// Invoked on every assignment to IsSelected, so it must be set before IsSelected is
        /// assigned.
        /// </summary>
        public System.Action<ModelElement> SelectedAction { get; set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                SetProperty(ref _isSelected, value);
                // Runs after SetProperty whatever SetProperty did, including when the value did
                // not change.
                SelectedAction.Invoke(this);
            }
        }

        public string Name { get; set; }

        public ElementTypes ElementType { get; set; }

        public Element Element { get; set; }

        public Package Package { get; set; }

        public string LastError { get; set; }

        public bool IsUsed { get; set; }
        public List<Element> ConnectedToElements { get; set; } = new List<Element>();

        /// <summary>
        /// Returns the first tag whose FQName or Name contains the given text as a substring, so
        /// "ToolboxVersion" also matches a longer name that contains it; with createNew set, a
        /// missing tag is added with value "0".
        /// </summary>
        public static TaggedValue GetVersionTag(EA.Element element, string tagToolboxVersion = "ToolboxVersion",
            bool createNew = false)
        {
            TaggedValue foundTag = element.TaggedValues.Cast<TaggedValue>().FirstOrDefault(
                (taggedValue) => taggedValue.FQName.Contains(tagToolboxVersion) || taggedValue.Name.Contains(tagToolboxVersion)
                );

            if (foundTag == null && createNew)
            {
                foundTag = (TaggedValue)element.TaggedValues.AddNew(tagToolboxVersion, "0");
            }

            return foundTag;
        }

        public override string ToString()
        {
            var strbuilder = new StringBuilder();
            // Only the case with neither field set gets the fixed label; any other case reads
            // Element below.
            if (Package == null && Element == null)
            {
                return "Migrate Model & Reference Data";
            }

            // "root" stands for no package, e.g. "Package: root Element: A (ID: 5, Stereotype: X)
            // - Version: ??".
            string packName="root";
            if (Package != null)
            {
                packName = $"{Package.Name} (ID: {Package.PackageID}, ParentID: {Package.ParentID})";
            }

            strbuilder.AppendFormat ("Package: {0} Element: {1} (ID: {2}, Stereotype: {3})",
                packName, Element.Name,
                Element.ElementID, Element.Stereotype
                );
            // Stays "??" when the element has no matching version tag; the lookup never creates
            // one here.
            string eaVersion = "??";
            var versionTag = GetVersionTag(Element);
            if (versionTag!=null)
            {
                eaVersion = versionTag.Value;
            }
            strbuilder.AppendFormat(" - Version: {0}", eaVersion);

            return strbuilder.ToString();
        }
    }
}
