/*
 * Holds the bindable state of one slave row: its number, name, PID and version, a status text and
 * code, a progress value, selection and boot-support flags, and a download status text. Every
 * setter returns early when the new value equals the stored one. Otherwise it stores the value and
 * raises PropertyChanged with the property's name, so bound views refresh only on real changes. No
 * member reads another, so the properties can be set in any order.
 */
using Evmenex.EtherCAT.Models;
using System;
using System.ComponentModel;

namespace Evmenex.EtherCAT.ViewModels
{
    public class FOESlaveViewModel : INotifyPropertyChanged
    {
        private Int32 number;

        private String name;

        private UInt32 pid;

        private SlaveVersion version;

        private String status;

        private Int32 statusCode;

        private Double progress;

        private Boolean isSelected;

        private Boolean isSupportBoot;

        private String downloadStatus;

        public Int32 Number
        {
            get { return this.number; }
            set
            {
                // This is a plain integer comparison, so setting 3 again after 3 raises nothing.
                if (this.number == value) { return; }
                this.number = value;
                this.OnPropertyChanged(nameof(Number));
            }
        }

        /// <summary>
        /// 名称
        /// </summary>
        public String Name
        {
            get { return this.name; }
            set
            {
                // The ordinal check is case-sensitive, so changing only the letter case still
                // notifies.
                if (String.Equals(this.name, value, StringComparison.Ordinal)) { return; }
                this.name = value;
                this.OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// PID
        /// </summary>
        public UInt32 PID
        {
            get { return this.pid; }
            set
            {
                if (this.pid == value) { return; }
                this.pid = value;
                this.OnPropertyChanged(nameof(PID));
            }
        }

        /// <summary>
        /// Version
        /// </summary>
        public SlaveVersion Version
        {
            get { return this.version; }
            set
            {
                // Whether a different SlaveVersion instance with the same contents counts as a
                // change depends on how that type defines ==.
                if (this.version == value) { return; }
                this.version = value;
                this.OnPropertyChanged(nameof(Version));
            }
        }

        public String Status
        {
            get { return this.status; }
            set
            {
                if (String.Equals(this.status, value, StringComparison.Ordinal)) { return; }
                this.status = value;
                this.OnPropertyChanged(nameof(Status));
            }
        }

        public Int32 StatusCode
        {
            get { return this.statusCode; }
            set
            {
                if (this.statusCode == value) { return; }
                this.statusCode = value;
                this.OnPropertyChanged(nameof(StatusCode));
            }
        }

        public Double Progress
        {
            get { return this.progress; }
            set
            {
                // The comparison is exact, so 0.5 to 0.5 is skipped, but NaN never equals itself
                // and assigning NaN notifies every time.
                if (this.progress == value) { return; }
                this.progress = value;
                this.OnPropertyChanged(nameof(Progress));
            }
        }

        public Boolean IsSelected
        {
            get { return this.isSelected; }
            set
            {
                // Unlike DeviceViewModel.IsSelected, this setter does nothing beyond storing the
                // value and notifying.
                if (this.isSelected == value) { return; }
                this.isSelected = value;
                this.OnPropertyChanged(nameof(IsSelected));
            }
        }

        public Boolean IsSupportBoot
        {
            get { return this.isSupportBoot; }
            set
            {
                if (this.isSupportBoot == value) { return; }
                this.isSupportBoot = value;
                this.OnPropertyChanged(nameof(IsSupportBoot));
            }
        }

        public String DownloadStatus
        {
            get { return this.downloadStatus; }
            set
            {
                // This follows the same ordinal rule as Status, and going from null to an empty
                // string counts as a change.
                if (String.Equals(this.downloadStatus, value, StringComparison.Ordinal)) { return; }
                this.downloadStatus = value;
                this.OnPropertyChanged(nameof(DownloadStatus));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(String propertyName)
        {
            // The local copy guards against a subscriber detaching between the null check and the
            // invocation.
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
