// Stands in for Enterprise Architect's automation interface (EA.TaggedValue, EA.Scenario,
// EA.ScenarioStep).
using System.Collections.Generic;

namespace EA
{
    public class TaggedValue
    {
        public string Name { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// The name as given to AddNew, e.g. "SGAM::Domain".
        /// </summary>
        public string FQName { get; set; }

        public bool Update()
        {
            return true;
        }
    }

    public class Scenario
    {
        private readonly List<ScenarioStep> _steps = new List<ScenarioStep>();

        public string Name { get; set; }
        public string Type { get; set; }

        public Collection Steps
        {
            get { return Collection.Over(_steps, (name, type) => new ScenarioStep { Name = name }); }
        }

        public bool Update()
        {
            return true;
        }
    }

    public class ScenarioStep
    {
        public string Name { get; set; }
        public int Pos { get; set; }

        /// <summary>
        /// The GUID of the element the step links to.
        /// </summary>
        public string Link { get; set; }

        public bool Update()
        {
            return true;
        }
    }
}
