/*
 * Keeps one string parameter and seven ListViewModel option entries in a bindable view model. Both
 * are built in the constructor, and each setter replaces the stored reference and calls
 * OnPropertyChanged only when Equals finds the new value different.
 */
#region using

using Evmenex.EtherCAT.Models;
using System.Collections.ObjectModel;

#endregion

namespace Evmenex.EtherCAT.ViewModels
{
    public class GmdHMFunctionOptionViewModel : ModelBase
    {
        private UserParameterViewModel<string> functionOptionParameter;
        private ObservableCollection<ListViewModel> functionOptions;
        public GmdHMFunctionOptionViewModel()
        {
            FunctionOptionParameter = new UserParameterViewModel<string>();
            // Seven ListViewModel items are created with their default constructor, so the
            // collection starts populated; nothing here sets their contents.
            FunctionOptions = new ObservableCollection<ListViewModel>
            {
                new ListViewModel(),
                new ListViewModel(),
                new ListViewModel(),
                new ListViewModel(),
                new ListViewModel(),
                new ListViewModel(),
                new ListViewModel()
            };
        }
        public UserParameterViewModel<string> FunctionOptionParameter
        {
            get => functionOptionParameter;
            set
            {
                if (Equals(FunctionOptionParameter, value)) return;

                functionOptionParameter = value;
                OnPropertyChanged(nameof(FunctionOptionParameter));
            }
        }
        public ObservableCollection<ListViewModel> FunctionOptions
        {
            get => functionOptions;
            set
            {
                // In-place item changes bypass this setter and are signalled by the collection's
                // CollectionChanged event.
                if (Equals(FunctionOptions, value)) return;

                functionOptions = value;
                OnPropertyChanged(nameof(FunctionOptions));
            }
        }
    }
}
