/*
 * Contract for views keyed by string id: open normally or modally with a title and controller,
 * check, activate or close.
 */
namespace Evmenex.EtherCAT.Controller
{
    public interface IViewController
    {
        bool IsOpen(string id);
        void Activate(string id);
        void Open(string id, string title, IViewModelController controller);
        void OpenModal(string id, string title, IViewModelController controller);
        void Close(string id);
    }
}
