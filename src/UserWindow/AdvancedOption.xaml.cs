/*
 * A modal dialog that edits an AdvancedProperty. Window_Loaded copies the IAP set by the caller,
 * or a default one, into the boxes and lists. Confirm_Click builds a new AdvancedProperty from
 * them only when the three number boxes parse. The caller reads IAP and closeType after the dialog
 * closes; Cancel or closing the window leaves IAP as given and closeType 0.
 */
using EvreLor.entity;
using System.Windows;

namespace EvreLor.UserWindow
{
    /// <summary>
    /// AdvancedOption.xaml 的交互逻辑：序列号设置
    /// </summary>
    public partial class AdvancedOption : Window
    {
        public AdvancedProperty IAP;
        /// <summary>1 确定</summary>
        public int closeType = 0;

        public AdvancedOption()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (IAP == null)
            {
                IAP = new AdvancedProperty();
            }
            Prefix.Text = IAP.prefix;
            ValueStart.Text = IAP.valueStart.ToString();
            StepSize.Text = IAP.stepSize.ToString();
            ScaleType.SelectedIndex = IAP.scaleType;
            IncreaseModel.SelectedIndex = IAP.increaseModel;
            RecordeNumber.Text = IAP.recordeNumber.ToString();
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            // Empty or malformed numbers keep the dialog open, before anything is changed.
            if (!(NumberBoxes.Parse<long>(long.TryParse, ValueStart, StepSize) && NumberBoxes.Parse<int>(int.TryParse, RecordeNumber)))
            {
                return;
            }
            // A fresh object replaces IAP instead of editing it, so the instance the caller passed
            // in stays unchanged unless the caller adopts this one.
            IAP = new AdvancedProperty
            {
                prefix = Prefix.Text,
                valueStart = long.Parse(ValueStart.Text),
                stepSize = long.Parse(StepSize.Text),
                scaleType = ScaleType.SelectedIndex,
                increaseModel = IncreaseModel.SelectedIndex,
                recordeNumber = int.Parse(RecordeNumber.Text)
            };
            this.Close();
            this.closeType = 1;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
