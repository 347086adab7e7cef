/*
 * SelectedViewModel is a bindable title with a selected flag. StepBriefViewModel owns four of them
 * and, through Select, keeps at most one selected.
 */
using Evmenex.EtherCAT.Models;
using System;

namespace Evmenex.EtherCAT.ViewModels
{
    public class SelectedViewModel : ModelBase
    {
        private bool _isSelected;
        private string _title;

        public SelectedViewModel()
        {

        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                SetProperty(ref _isSelected, value);
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }

            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetProperty(ref _title, value);
            }
        }
    }

    /// <summary>
    /// This class does not derive from ModelBase and raises no notifications itself; changes are
    /// reported only by each step's IsSelected and Title.
    /// </summary>
    public class StepBriefViewModel
    {
        private SelectedViewModel[] _steps;

        public StepBriefViewModel()
        {
            Step0 = new SelectedViewModel();
            Step1 = new SelectedViewModel();
            Step2 = new SelectedViewModel();
            Step3 = new SelectedViewModel();

            // The array holds the same instances as Step0 to Step3, and those properties are
            // get-only, so the two cannot drift apart.
            _steps = new SelectedViewModel[4];
            _steps[0] = Step0;
            _steps[1] = Step1;
            _steps[2] = Step2;
            _steps[3] = Step3;
        }

        public SelectedViewModel Step0 { get; }

        public SelectedViewModel Step1 { get; }

        public SelectedViewModel Step2 { get; }

        public SelectedViewModel Step3 { get; }

        public void Select(int step)
        {
            // Each step's flag becomes step == i. Select(2) leaves only Step2 true, while an index
            // outside 0 to 3, such as -1 or 4, clears all four.
            for (int i = 0; i < _steps.Length; i++)
            {
                _steps[i].IsSelected = step == i;
            }
        }
    }
}
