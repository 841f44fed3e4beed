/*
 * Colours a status indicator according to how the running time of an item compares with its
 * expected duration. Initialize stores both durations and the completion flag, then UpdateStatus
 * chooses one of three colour sets for the gradient stops: one for running past the expected time,
 * one for coming within a day of it while not complete, and one for all other cases.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SourceCode.Viewflow.Controls
{
    public partial class RunningTimeStatus : UserControl
    {
        private bool _isComplete;
        /// <summary>
        /// One day; UpdateStatus adds this margin to the running time to choose the middle colour
        /// set.
        /// </summary>
        private TimeSpan _durationHourVariation = TimeSpan.FromDays(1);

        private TimeSpan _expectedDuration { get; set; }
        private TimeSpan _runningDuration { get; set; }
        
        public RunningTimeStatus()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        public void Initialize(TimeSpan runningDuration, TimeSpan expectedDuration, bool isComplete)
        {
            _expectedDuration = expectedDuration;
            _runningDuration = runningDuration;
            _isComplete = isComplete;
            UpdateStatus();
        }

        /// <summary>
        /// When the expected duration is zero or TimeSpan.MinValue, the stops keep the colours they
        /// already have. For example, with 10 days expected: 11 days running selects the first set;
        /// 9.5 days running and not complete gives 9.5 + 1 &gt; 10 and selects the second set; 9.5
        /// days complete, or 8 days, selects the last set.
        /// </summary>
        private void UpdateStatus()
        {
            if (_expectedDuration != TimeSpan.MinValue && _expectedDuration != TimeSpan.FromSeconds(0))
            {
                if (_runningDuration > _expectedDuration)
                {
                    BackLineStop1.Color = Color.FromArgb(255, 180, 39, 25);
                    BackLineStop2.Color = Color.FromArgb(255, 222, 32, 35);
                    BottomDarkStop1.Color = Color.FromArgb(255, 230, 47, 5);
                    BottomDarkStop2.Color = Color.FromArgb(255, 230, 47, 5);
                    TopLightStop1.Color = Color.FromArgb(255, 235, 109, 50);
                    TopLightStop2.Color = Color.FromArgb(255, 246, 117, 107);
                    
                }
                else if (_runningDuration + _durationHourVariation > _expectedDuration && !_isComplete)
                {
                    BackLineStop1.Color = Color.FromArgb(255, 240, 116, 20);
                    BackLineStop2.Color = Color.FromArgb(255, 242, 143, 45);
                    BottomDarkStop1.Color = Color.FromArgb(255, 252, 203, 51);
                    BottomDarkStop2.Color = Color.FromArgb(255, 252, 203, 51);
                    TopLightStop1.Color = Color.FromArgb(255, 251, 214, 98);
                    TopLightStop2.Color = Color.FromArgb(255, 255, 220, 110);
                    
                }
                else
                {
                    BackLineStop1.Color = Color.FromArgb(255, 21, 120, 17);
                    BackLineStop2.Color = Color.FromArgb(255, 75, 147, 52);
                    BottomDarkStop1.Color = Color.FromArgb(255, 137, 210, 113);
                    BottomDarkStop2.Color = Color.FromArgb(255, 25, 142, 19);
                    TopLightStop1.Color = Color.FromArgb(255, 114, 213, 99);
                    TopLightStop2.Color = Color.FromArgb(255, 171, 239, 151);
                }

            }
        }
    }

    
}
