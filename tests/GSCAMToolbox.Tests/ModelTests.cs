/*
 * xUnit tests for the toolbox's search, report, version and model-element types, all run against
 * an in-memory EA repository built in the constructor. The XML search is checked for the use cases
 * it matches and for the actor and invoke children it builds. The report factory is checked for
 * the trees it builds, and VersionString for parsing and comparing. ModelElement is checked for
 * its text, its version tag and its selection behaviour.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using EA;
using GSCAMToolbox.Logic;
using GSCAMToolbox.Model;
using Xunit;

namespace GSCAMToolbox.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts with a fresh repository
        /// holding one package and one element.
        /// </summary>
        private readonly Repository _repository = new Repository();
        private readonly Package _package;
        private readonly Element _element;

        public ModelTests()
        {
            _package = _repository.Models.AddNew("P", "Package");
            _element = _package.Elements.AddNew("E", "GSCAM::Use Case");
            _element.Stereotype = "S";
        }

        private static XmlDocument UseCases()
        {
            var xmlDoc = new XmlDocument();
            // Names mix apostrophes and double quotes so that the search must handle both, and one
            // entry has a non-use-case type so that the type filter is exercised.
            xmlDoc.LoadXml("<UseCases>"
                + "<UseCase name=\"Log'in user\" type=\"GSCAM::High Level Use Case\">"
                + "<Actors>Operator:Logical, Grid ,</Actors><Invokes>Check:Primary, Report</Invokes></UseCase>"
                + "<UseCase name=\"Say &quot;hi&quot; and 'bye'\" type=\"GSCAM::High Level Use Case\"/>"
                + "<UseCase name=\"Log'in node\" type=\"Node\"/>"
                + "</UseCases>");
            return xmlDoc;
        }

        [Fact]
        public void SearchFromXmlFindsUseCasesWithTheirActorsAndInvokes()
        {
            ITransformItem item = Assert.Single(SearchModalLogic.SearchFromXml(UseCases(), "Log'in", ElementTypes.HighLevelUseCase));

            Assert.Equal("Log'in user", item.Name);
            Assert.Equal(ElementTypes.HighLevelUseCase, item.ElementType);
            var children = item.GetChildItems().Cast<TransformChildItem>().ToList();
            // "Grid " keeps its trailing space, while the empty entry after the trailing comma
            // yields no child.
            Assert.Equal(new[] { "Operator", "Grid ", "Check", "Report" }, children.Select(child => child.Name));
            // A ":Logical" suffix makes a logical actor and a bare actor becomes a component. A
            // ":Primary" suffix makes a primary use case and a bare invoke becomes a plain use
            // case.
            Assert.Equal(new List<ElementTypes> { ElementTypes.LogicalActor, ElementTypes.Component, ElementTypes.PrimaryUseCase, ElementTypes.UseCase },
                children.Select(child => child.ElementType));
            Assert.All(children, child => Assert.Same(item, child.Parent));
        }

        [Fact]
        public void SearchFromXmlQuotesAnyNameAndNeedsADocument()
        {
            Assert.Equal("Say \"hi\" and 'bye'", Assert.Single(SearchModalLogic.SearchFromXml(UseCases(), "\"hi\" and 'b", ElementTypes.HighLevelUseCase)).Name);
            Assert.Equal("Log'in node", Assert.Single(SearchModalLogic.SearchFromXml(UseCases(), "", ElementTypes.Component)).Name);
            // Matching is case-sensitive, so lower-case "log'in" finds nothing, and a null
            // document gives an empty result rather than an exception.
            Assert.Empty(SearchModalLogic.SearchFromXml(UseCases(), "log'in", ElementTypes.HighLevelUseCase));
            Assert.Empty(SearchModalLogic.SearchFromXml(null, "Log'in", ElementTypes.HighLevelUseCase));
        }

        [Fact]
        public void ReportItemFactoryBuildsTrees()
        {
            IReportItem fromDescriptions = ReportItemFactory.NewReportItem(_element, new[] { "first", "second" });
            Assert.True(fromDescriptions.IsParent);
            Assert.Equal("E", fromDescriptions.Description);
            Assert.Same(_element, fromDescriptions.Element);
            Assert.Equal(new[] { "first", "second" }, fromDescriptions.GetChildItems().Select(child => child.Description));
            Assert.All(fromDescriptions.GetChildItems(), child => Assert.False(child.IsParent));
            Assert.Null(fromDescriptions.GetChildItems().First().GetChildItems());

            IReportItem fromItems = ReportItemFactory.NewReportItem(_element,
                new[] { new ReportChildItem("kept"), ReportItemFactory.NewReportItem("dropped") });
            Assert.Equal("kept", Assert.Single(fromItems.GetChildItems()).Description);

            IReportItem textOnly = ReportItemFactory.NewReportItem("parent", new List<string>());
            Assert.Equal("parent", textOnly.Description);
            Assert.Null(textOnly.Element);
            Assert.Empty(textOnly.GetChildItems());
        }

        [Fact]
        public void VersionStringParsesComparesAndPrints()
        {
            Assert.Equal("1.2.3", new VersionString("1.2.3").ToString());
            // Parsing stops at the first part that is not a number, so "2.x.5" keeps only "2", and
            // empty text gives "0".
            Assert.Equal("2", new VersionString("2.x.5").Version);
            Assert.Equal("0", new VersionString("").Version);
            // The result is the difference of the first unequal part: minor parts 5 and 2 give 3.
            Assert.Equal(3, new VersionString("1.5").CompareTo(new VersionString("1.2")));
            // Missing parts count as zero, so "1" equals "1.0.0".
            Assert.True(new VersionString("1").Equals(new VersionString("1.0.0")));
            Assert.True(new VersionString().Compare(new VersionString("1.2.3"), new VersionString("1.2.4")) < 0);

            var version = new VersionString("4.1");
            // Assigning null leaves the previous version text unchanged.
            version.Version = null;
            Assert.Equal("4.1", version.Version);
        }

        [Fact]
        public void ModelElementShowsItsVersionTag()
        {
            Assert.Equal("Migrate Model & Reference Data", new ModelElement().ToString());
            // With no tag the version prints as "??", and with no package the text shows "root".
            Assert.Equal("Package: root Element: E (ID: 1, Stereotype: S) - Version: ??", new ModelElement(_element).ToString());

            // createNew adds a tag whose value starts at "0".
            TaggedValue created = ModelElement.GetVersionTag(_element, createNew: true);
            Assert.Equal("0", created.Value);
            created.Value = "1.2";
            Assert.Same(created, ModelElement.GetVersionTag(_element, "Version"));
            Assert.Equal("Package: P (ID: 1, ParentID: 0) Element: E (ID: 1, Stereotype: S) - Version: 1.2",
                new ModelElement(_element, _package).ToString());

            _element.TaggedValues.AddNew("SGAM::Domain", "Grid");
            // A tag under another name does not count, so looking up "Zone" still gives null.
            Assert.Null(ModelElement.GetVersionTag(_element, "Zone"));
        }

        [Fact]
        public void ModelElementSelectionNotifiesOnChangeAndRunsTheActionEachTime()
        {
            var modelElement = new ModelElement(_element);
            var changes = new List<string>();
            int actions = 0;
            modelElement.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);
            modelElement.SelectedAction = selected => actions++;

            modelElement.IsSelected = true;
            // The second assignment repeats the same value, so it raises no PropertyChanged event
            // but still runs the action, which gives two actions and one change.
            modelElement.IsSelected = true;

            Assert.True(modelElement.IsSelected);
            Assert.Equal(new[] { "IsSelected" }, changes);
            Assert.Equal(2, actions);
        }
    }
}
