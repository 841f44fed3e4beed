/*
 * Three UserControls share one stateless hover behaviour: each starts one animation when the
 * pointer enters it and another when the pointer leaves. They differ only by class name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace LookInDropDown.Buttons
{
    public partial class GroupsBTN : UserControl
    {
        public GroupsBTN()
        {
            // InitializeComponent has to run first, since MouseEnterAnimation and
            // MouseLeaveAnimation are reachable only once the control has been built.
            InitializeComponent();
        }

       private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // Begin is called on every enter, so leaving and re-entering quickly plays the enter
            // animation again.
            MouseEnterAnimation.Begin();
        }

       private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // The leave animation is started without stopping the enter one first.
            MouseLeaveAnimation.Begin();
        }
    }

    
    public partial class PeopleBTN : UserControl
    {
        /// <summary>
        /// Same hover handling as GroupsBTN, with this control's own pair of animations.
        /// </summary>
        public PeopleBTN()
        {
            InitializeComponent();
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            MouseEnterAnimation.Begin();
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            MouseLeaveAnimation.Begin();
        }
    }

    
    public partial class RolesBTN : UserControl
    {
        /// <summary>
        /// Same hover handling as GroupsBTN and PeopleBTN.
        /// </summary>
        public RolesBTN()
        {
            InitializeComponent();
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            MouseEnterAnimation.Begin();
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            MouseLeaveAnimation.Begin();
        }
    }
}
