// Replaces the maker's step-through control of Toolbox.Core, written from its callers in this
// project.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;
using Toolbox.Core.Interfaces;

namespace Toolbox.Core.BaseGUI
{
    /// <summary>
    /// The step-through window's control. It reads its host's DockableConfigPath, a file of
    /// chapters, each with an explanation and steps:
    /// &lt;StepThrough&gt;&lt;Chapter name=".."&gt;&lt;Explanation&gt;..&lt;/Explanation&gt;
    /// &lt;Step command=".." parameter=".."&gt;button text&lt;/Step&gt;&lt;/Chapter&gt;&lt;/StepThrough&gt;.
    /// Each step is a button that runs its command through the host.
    /// </summary>
    [ComVisible(true)]
    [ProgId(ProgIdName)]
    public class StepThroughDockable : UserControl, IStepThroughDockable
    {
        public const string ProgIdName = "Toolbox.Core.StepThroughDockable";

        private readonly Label _explanation = new Label { Dock = DockStyle.Top, Height = 80 };
        private readonly FlowLayoutPanel _steps = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true
        };
        private IStepThroughDockableHost _host;
        private XDocument _config;
        private string _chapter;

        public StepThroughDockable()
        {
            Controls.Add(_steps);
            Controls.Add(_explanation);
        }

        /// <summary>
        /// Reads the host's config and shows its first chapter.
        /// </summary>
        public IStepThroughDockableHost Host
        {
            get { return _host; }
            set
            {
                _host = value;
                _config = XDocument.Load(value.DockableConfigPath);
                ShowExplanationChapter = (string)_config.Root.Element("Chapter")?.Attribute("name");
            }
        }

        public string ShowExplanationChapter
        {
            get { return _chapter; }
            set
            {
                _chapter = value;
                XElement chapter = _config?.Root.Elements("Chapter").FirstOrDefault(c => (string)c.Attribute("name") == value);
                _explanation.Text = (string)chapter?.Element("Explanation") ?? "";
                _steps.Controls.Clear();
                foreach (XElement step in chapter?.Elements("Step") ?? Enumerable.Empty<XElement>())
                {
                    string command = (string)step.Attribute("command");
                    string parameter = (string)step.Attribute("parameter") ?? "";
                    var button = new Button { Text = step.Value, Tag = command, AutoSize = true };
                    button.Click += (sender, e) => _host.ExecuteCommand(command, parameter);
                    _steps.Controls.Add(button);
                }
                UpdateSteps();
            }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            UpdateSteps();
        }

        /// <summary>
        /// Each step is visible and enabled as the host says for its command.
        /// </summary>
        private void UpdateSteps()
        {
            if (_host == null)
            {
                return;
            }
            foreach (Button button in _steps.Controls)
            {
                button.Visible = _host.IsItemVisible((string)button.Tag);
                button.Enabled = _host.IsItemEnabled((string)button.Tag);
            }
        }
    }
}
