/*
 * Carries a changed slave object's slave number, axis, object index and subindex, and its raw
 * value bytes.
 */
using System;

namespace Evmenex.EtherCAT.Controller {
  public class SlaveObjectValueChangedEventArgs : EventArgs {
    public int SlaveNumber { get; set; }
    public int Axis { get; set; }

    public ushort Index { get; set; }
    public byte SubIndex { get; set; }
    public byte[] Value { get; set; }
  }
}
