/*
 * Holds one string parameter and a collection of seven boolean parameters, each wrapped in
 * UserParameterViewModel, for data binding. The constructor creates all of them, so both
 * properties are non-null right after construction. Each setter stores a new value and calls
 * OnPropertyChanged with the property's name only when Equals finds it different from the current
 * one.
 */
#region using

using Evmenex.EtherCAT.Models;
using System.Collections.ObjectModel;

#endregion

namespace Evmenex.EtherCAT.ViewModels
{
    public class ComHMFunctionOptionViewModel : ModelBase
    {
        private UserParameterViewModel<string> functionOptionParameter;
        private ObservableCollection<UserParameterViewModel<bool>> functionOptions;
        public ComHMFunctionOptionViewModel()
        {
            FunctionOptionParameter = new UserParameterViewModel<string>();
            // Exactly seven default entries are created here; the setter below accepts a
            // collection of any size, or null.
            FunctionOptions = new ObservableCollection<UserParameterViewModel<bool>>
            {
                new UserParameterViewModel<bool>(),
                new UserParameterViewModel<bool>(),
                new UserParameterViewModel<bool>(),
                new UserParameterViewModel<bool>(),
                new UserParameterViewModel<bool>(),
                new UserParameterViewModel<bool>(),
                new UserParameterViewModel<bool>()
            };
        }
        public UserParameterViewModel<string> FunctionOptionParameter
        {
            get => functionOptionParameter;
            set
            {
                // Assigning the same instance again stores nothing and calls no notification.
                if (Equals(FunctionOptionParameter, value)) return;

                functionOptionParameter = value;
                OnPropertyChanged(nameof(FunctionOptionParameter));
            }
        }
        public ObservableCollection<UserParameterViewModel<bool>> FunctionOptions
        {
            get => functionOptions;
            set
            {
                // Only replacing the whole collection passes through here; adding or removing
                // items is reported by ObservableCollection's own CollectionChanged event.
                if (Equals(FunctionOptions, value)) return;

                functionOptions = value;
                OnPropertyChanged(nameof(FunctionOptions));
            }
        }
    }
}
