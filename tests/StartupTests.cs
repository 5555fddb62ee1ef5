/*
 * Checks that the ribbon setup calls, repeated the way startup and button creation make them,
 * leave a single tab and never duplicate a panel.
 */
using Autodesk.Revit.UI;
using Autodesk.Windows;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace DimentionLine.Tests
{
    public class StartupTests
    {
        [Fact]
        public void OnStartupRibbonCallsLeaveOneTabWithOnePanelOfEachName()
        {
            UIControlledApplication application = new UIControlledApplication();

            // As OnStartup calls them, then again as CreateButton does for each button.
            RibbonCreate.CreateOBVATOTab(application, "Torlavel");
            RibbonCreate.CreateOBVATORibbonPanels(application, "Torlavel", new List<string>() { "Общие" });
            RibbonCreate.CreateOBVATORibbonPanels(application, "Torlavel", new List<string>() { "АР" });
            RibbonCreate.CreateOBVATOTab(application, "Torlavel");
            RibbonCreate.CreateOBVATORibbonPanels(application, "Torlavel", new List<string>() { "АР", "Общие" });

            Assert.Equal(new[] { "Torlavel" }, ComponentManager.Ribbon.Tabs.Select(t => t.Title));
            // Panels are expected in the order they were first created, so the last call listing
            // "АР" before "Общие" neither reorders nor adds panels.
            Assert.Equal(new[] { "Общие", "АР" }, application.GetRibbonPanels("Torlavel").Select(p => p.Name));
        }
    }
}
