// Stand-in for the Krypton Navigator, an outside Windows Forms UI library that no registry serves: called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace ComponentFactory.Krypton.Navigator
{
    public class NavigatorButton
    {
        public NavigatorButton() { CloseButton = new ButtonSpecNavigator(); ContextButton = new ButtonSpecNavigator(); NextButton = new ButtonSpecNavigator(); PreviousButton = new ButtonSpecNavigator(); ButtonSpecs = new List<ButtonSpecNavigator>(); }
        public ButtonDisplayLogic ButtonDisplayLogic { get; set; }
        public ButtonSpecNavigator CloseButton { get; private set; }
        public ButtonSpecNavigator ContextButton { get; private set; }
        public ButtonSpecNavigator NextButton { get; private set; }
        public ButtonSpecNavigator PreviousButton { get; private set; }
        /// <summary>
        /// This setting is only stored and no close button is drawn, so the action never runs; in
        /// Krypton, the page's close button carries it out.
        /// </summary>
        public CloseButtonAction CloseButtonAction { get; set; }
        public ButtonDisplay CloseButtonDisplay { get; set; }
        public ButtonDisplay ContextButtonDisplay { get; set; }
        public List<ButtonSpecNavigator> ButtonSpecs { get; private set; }
    }
}
