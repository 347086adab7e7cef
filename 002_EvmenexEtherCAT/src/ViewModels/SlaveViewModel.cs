/*
 * Plain data describing one slave: its number, name, PID, version, and flags for online and
 * unknown. The setters do not raise PropertyChanged in this code.
 */
using Evmenex.EtherCAT;
using Evmenex.EtherCAT.Models;
using PropertyChanged;
using System;
using System.ComponentModel;

namespace Evmenex.EtherCAT.ViewModels {
  public class SlaveViewModel : INotifyPropertyChanged {
    public SlaveViewModel() {
    }

    /// <summary>
    /// unknown defaults to false; Online is not set here and starts false.
    /// </summary>
    public SlaveViewModel(int number, string name, uint pID, SlaveVersion version, bool unknown = false) {
      Number = number;
      Name = name;
      PID = pID;
      Version = version;
      Unknown = unknown;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public int Number { get; set; }
    public string Name { get; set; }
    public uint PID { get; set; }
    public SlaveVersion Version { get; set; }

    public bool Online { get; set; }
    public bool Unknown { get; set; }
  }
}
