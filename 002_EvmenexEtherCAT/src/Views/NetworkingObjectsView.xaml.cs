/*
 * Hosts the main ribbon window of the EtherCAT tool and wires its docked documents, dialogs and
 * ribbon commands to one NetworkingObjectsViewModel. The constructor creates the document and
 * window controllers, then registers each document under a string ContentId ("0" home/connect, "1"
 * object dictionary, "2" motion simulation, "4" firmware upgrade, plus the auto-tuning id) with a
 * view that is built only when needed. Motion simulation, auto-tuning and firmware upgrade share
 * the _locker field: each opener calls CheckFunctionLock, navigates, then locks, and the
 * document's Closed or Closing handler unlocks it. Connection events from ConnectVM, handled once
 * the window has loaded, enable or disable the documents through the dispatcher, and an offline
 * slave trims the slave list.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AvalonDock.Layout;
using Fluent;
using Evmenex.EtherCAT;
using Evmenex.EtherCAT.Controller;
using Evmenex.EtherCAT.Models;
using Evmenex.EtherCAT.ViewModels;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;

namespace Evmenex.EtherCAT.Views
{
    /// <summary>
    /// Interaction logic for NetworkingObjectsView.xaml
    /// </summary>
    public partial class NetworkingObjectsView : RibbonWindow
    {
        NetworkingObjectsViewModel viewModel;
        DocumentController viewController;
        WindowController windowController;

        // 防止运动模拟和自整定同时开启
        FunctionLocker _locker;

        public NetworkingObjectsView()
        {
            // This call must come first: it assigns the XAML-named elements such as documents,
            // ribbon and objectDicTab, which the next two calls and later handlers use.
            InitializeComponent();

            // The order matters because the registrations and lambdas in InitializeDocument use
            // viewController, windowController and viewModel, which are created here.
            InitializeViewModel();
            InitializeDocument();

            Loaded += OnLoaded;
        }

        #region 初始化

        /// <summary>
        /// 初始化ViewModel
        /// </summary>
        void InitializeViewModel()
        {
            // documents is the docking element declared in XAML. The controller looks documents up
            // by ContentId for GoTo, Enable and GetDocument.
            viewController = new DocumentController(documents);
            windowController = new WindowController();

            // The view model gets the same controllers, so it can open documents and windows by
            // the keys registered in InitializeDocument.
            viewModel = new NetworkingObjectsViewModel(viewController, windowController);
            DataContext = viewModel;

        }

        /// <summary>
        /// 初始化文档界面
        /// </summary>
        void InitializeDocument()
        {
            // The locker records the id of the exclusive function that currently owns it. The ids
            // 2, 4 and the auto-tuning id match the document ContentIds, which is how
            // CheckFunctionLock finds the document to close from LockId.
            _locker = new FunctionLocker();

            #region Document
            var home = new LayoutDocument() { ContentId = "0", Title = "主页" };
            var objectDic = new LayoutDocument() { ContentId = "1", Title = "对象字典" };
            // The object dictionary ribbon tab follows this document's active state: it is shown
            // and selected while the document is active and hidden otherwise.
            objectDic.IsActiveChanged += (s, r) => { ShowObjectDicRibbonTab(objectDic.IsActive); };

            var motion = new LayoutDocument() { ContentId = "2", Title = "运动模拟" };
            motion.Closed += (s, e) =>
            {
                // Releases the simulator, and clearing IsViewVisiable makes the next Motion_Click
                // call Initialize again instead of only navigating.
                viewModel.MSController.Close();

                // 运动模拟关闭后，需要复位状态信息
                viewModel.MSController.ViewModel.IsViewVisiable = false;

                _locker.Unlock();
            };

            var foe = new LayoutDocument() { ContentId = "4", Title = "固件升级" };
            foe.Closing += (s, e) =>
            {
                // The close is cancelled while a firmware operation is running, and the lock is
                // kept until the document really closes.
                e.Cancel = !viewModel.FOEVM.IsOperationEnable;

                if (!e.Cancel) _locker.Unlock();
            };

            // Each Lazy defers building its view until the controller first reads the value. A
            // document that is never opened never constructs its view.
            Lazy<Visual> connect = new Lazy<Visual>(() =>
            {
                return new ConnectView(viewModel.ConnectVM, viewController);
            });
            Lazy<Visual> objectDictionary = new Lazy<Visual>(() =>
            {
                return new OnlineObjectDictionaryView(viewModel.ObjectDictionaryVM);
            });
            Lazy<Visual> motionSimulator = new Lazy<Visual>(() =>
            {
                return new MotionSimulatorView(viewModel.MSController.ViewModel);
            });
            Lazy<Visual> foeView = new Lazy<Visual>(() =>
            {
                return new FOEView(viewModel.FOEVM);
            });

            viewController.Register(home, connect);
            viewController.Register(objectDic, objectDictionary);
            viewController.Register(motion, motionSimulator);
            viewController.Register(foe, foeView);

            // Auto-tuning is registered by id with a factory that receives its view model, not as
            // a fixed lazy view. Its document is looked up by the same id after Initialize.
            viewController.Register(MultiDeviceAutoTuningController.Id.ToString(), (m) =>
            {
                // The factory receives the model object; the as-cast yields null if it is not a
                // MultiDeviceAutoTuningViewModel.
                return new AutoTuningView(m as MultiDeviceAutoTuningViewModel);
            });
            #endregion

            #region Window
            // The result window is created through windowController by this string key, so whoever
            // asks for it must use the same key.
            windowController.Register("MultiAxisAutoTuningResultViewModel", (m) =>
            {
                return new MultiAxisAutoTuningResultView(m as MultiAxisAutoTuningResultViewModel);
            });
            #endregion
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Handlers are attached on Loaded and not in the constructor. Events raised before the
            // window loads are not handled here.
            viewModel.ConnectVM.SlaveOffline += OnSlaveOffline;
            viewModel.ConnectVM.Connecting += OnConnecting;
            viewModel.ConnectVM.Disconnecting += OnDisconnecting;

            // BeginInvoke queues the home navigation, so it runs after the Loaded handling has
            // finished, not inside it.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Home_Click(null, null);
            }));
        }

        void OnConnecting(object sender, EventArgs e)
        {
            ViewDispatcher.BegingInvoke(new Action(() =>
            {
                // "0" is passed as the excepted id, as in ribbon_IsHitTestVisibleChanged, so the
                // home/connect page keeps its own state while the other documents are enabled.
                viewController.Enable(true, "0");
            }));
        }

        void OnDisconnecting(object sender, EventArgs e)
        {
            ViewDispatcher.BegingInvoke(new Action(() =>
            {
                // This disables the other documents on disconnect, with home "0" again excepted.
                viewController.Enable(false, "0");
            }));
        }

        /// <summary>
        /// e is the 1-based station number of the first slave reported offline. Invoke runs the
        /// body synchronously on the UI thread because it changes the bound Slaves collection.
        /// </summary>
        void OnSlaveOffline(object sender, int e)
        {
            ViewDispatcher.Invoke(new Action(() =>
            {
                // 从e开始检查，列出其中掉线的Slave

                var devs = new List<SlaveViewModel>();

                var count = viewModel.ConnectVM.Slaves.Count;
                // Station numbers run from 1 to count, and list index is number - 1. Example:
                // count 5, e 3 checks stations 3, 4 and 5 (indices 2 to 4) and collects only those
                // that are really offline.
                for (int i = e; i <= count; i++)
                {
                    if (!SlaveStatusManager.Default.IsSlaveOnline(i))
                    {
                        devs.Add(viewModel.ConnectVM.Slaves[i - 1]);
                    }
                }

                // NOTE(2020/03/19): 在掉线的从站开始的所有slave都会被移除 
                for (int i = count - 1; i >= e - 1; i--)
                {
                    // Removal runs from the end, so the indices still to be removed stay valid.
                    // With count 5 and e 3, indices 4, 3 and 2 go and stations 1 and 2 remain.
                    // With e 1 the list is emptied; with e above count nothing is removed.
                    viewModel.ConnectVM.Slaves.RemoveAt(i);
                }

                //意外断开
                Operation.DeviceOfflieDialog(devs);//从站连接异常,以弹窗形式显示

                // After an offline event, every document but home is disabled, as on disconnect.
                viewController.Enable(false, "0");
            }));
        }

        #endregion

        #region 权限

        private void RibbonButton_Login_Click(object sender, RoutedEventArgs e)
        {
            LoginView loginView = new LoginView();
            loginView.Owner = this;
            // ShowDialog blocks until the login window closes, so the header below reflects the
            // login state after the attempt.
            loginView.ShowDialog();
            if (AppUser.Default.IsLogin())
                loginLable.Header = AppUser.Default.Name;
            else
                loginLable.Header = "未登录";
        }

        #endregion

        #region 功能目录

        /// <summary>
        /// 主页
        /// </summary>
        private void Home_Click(object sender, RoutedEventArgs e)
        {
            viewController.GoTo("0");
        }

        /// <summary>
        /// 对象字典
        /// </summary>
        private void ObjectDictionary_Click(object sender, RoutedEventArgs e)
        {
            viewController.GoTo("1");
        }

        /// <summary>
        /// 运动模拟
        /// </summary>
        private void Motion_Click(object sender, RoutedEventArgs e)
        {
            // Without a connection the click is ignored silently, with no message.
            if (!viewModel.ConnectVM.IsConnected)
            {
                return;
            }

            // The simulator requires every slave to be in the OP state; otherwise a warning is
            // shown and nothing opens.
            if (!SlaveStatusManager.Default.AllIsOp(true))
            {
                MessageBox.Show(@"设备不在""操作""状态，无法启动运动模拟功能", "Node Master Studio", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // CheckFunctionLock returns true when this open must abort. If motion simulation
            // already owns the lock it returns false, so a repeat click just navigates to the open
            // document.
            if(CheckFunctionLock(2))
            {
                return;
            }

            viewController.GoTo("2");

            // 防止运动模拟和自整定同时开启
            _locker.Lock(2);

            // The simulator is initialized only when its view is not visible yet. Repeat clicks
            // while it is open keep the running session.
            if (!viewModel.MSController.ViewModel.IsViewVisiable)
            {
                viewModel.MSController.Initialize(viewModel.ConnectVM.SelectedNetwork, viewModel.DeviceManager.GetEvmeNexDevice());
            }
        }

        /// <summary>
        /// 固件升级
        /// </summary>
        private void FOE_Click(object sender, RoutedEventArgs e)
        {
            if (!viewModel.ConnectVM.IsConnected)
            {
                return;
            }

            // The firmware lock taken below is released in the foe Closing handler, and only when
            // that close is not cancelled.
            if(CheckFunctionLock(4))
            {
                return;
            }

            viewController.GoTo("4");

            _locker.Lock(4);
        }

        /// <summary>
        /// 自整定
        /// </summary>
        private void OpenAutoTuning(object sender, RoutedEventArgs e)
        {
            if (!viewModel.ConnectVM.IsConnected)
            {
                return;
            }

            // The lock check comes before the IsRuning test, so a competing function is offered
            // for closing first.
            if(CheckFunctionLock(MultiDeviceAutoTuningController.Id))
            {
                return;
            }

            if (viewModel.MultiAutoTuningController.IsRuning)
            {
                // A running auto-tuning session is brought forward instead of being initialized
                // again.
                viewModel.MultiAutoTuningController.Activate();
                return;
            }

            viewModel.MultiAutoTuningController.Initialize(viewModel.ConnectVM.SelectedNetwork, viewModel.DeviceManager.GetEvmeNexDevice());

            // 防止运动模拟和自整定同时开启
            _locker.Lock(MultiDeviceAutoTuningController.Id);

            //页面被关闭
            viewController.GetDocument(MultiDeviceAutoTuningController.Id.ToString()).Closed += (s,t) =>
            {
                // Releasing here lets motion simulation or firmware upgrade be opened without the
                // conflict prompt once the auto-tuning document is closed.
                _locker.Unlock();
            };
        }


        #endregion

        #region 功能目录

        /// <summary>
        /// 离线驱动器库
        /// </summary>
        private void OfflineDevice_Click(object sender, RoutedEventArgs e)
        {
            // The offline library does not depend on a connection and opens as a modal dialog over
            // the main window.
            OfflineObjectDictionaryView offlineView = new OfflineObjectDictionaryView();
            offlineView.Owner = Application.Current.MainWindow;
            offlineView.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            offlineView.ShowDialog();
        }
        #endregion

        #region 功能目录

        /// <summary>
        /// 导入对象字典参数
        /// </summary>
        private void ObjectDictionary_LoadFile_Click(object sender, RoutedEventArgs e)
        {
            // Importing parameters is refused while any slave is offline.
            if (SlaveStatusManager.Default.HasOfflineSlave())
            {
                Operation.ShowWarning("EtherCAT调试软件", "从站连接异常。请检查从站连接!");
                return;
            }

            viewModel.ObjectDictionaryVM.Load();
        }

        /// <summary>
        /// 导出对象字典参数
        /// </summary>
        private void ObjectDictionary_ExportFile_Click(object sender, RoutedEventArgs e)
        {
            viewModel.ObjectDictionaryVM.Save();
        }

        /// <summary>
        /// 上载对象字典参数
        /// </summary>
        private void ObjectDictionary_Upload_Click(object sender, RoutedEventArgs e)
        {
            SelectDeviceView deviceView = new SelectDeviceView();
            SelectDeviceViewModel vm = new SelectDeviceViewModel(viewModel.ConnectVM.Slaves);
            vm.OKCommand = new DelegateCommand(() =>
            {
                deviceView.DialogResult = true;
                deviceView.Close();
            });
            deviceView.DataContext = vm;
            deviceView.Owner = this;
            // OKCommand sets DialogResult to true. Closing the dialog any other way leaves it
            // false, so nothing is uploaded.
            var ret = deviceView.ShowDialog();

            if (ret.Value)
            {
                var count = vm.Devices.Count(t => t.IsSelected);
                if (count > 0)
                {
                    // ToArray fixes the selected numbers before the background task reads them.
                    var numbers = vm.Devices.Where(dev => dev.IsSelected).Select(dev => dev.VM.Number).ToArray();

                    OperationProgressViewModel progressVM = new OperationProgressViewModel();
                    progressVM.Title = "上传参数";

                    var statusVM = new ObjectStatusViewModel();
                    statusVM.Title = "对象字典上传参数失败项";

                    // Upload runs on a thread-pool thread and reports into progressVM and statusVM
                    // while the progress dialog is shown on the UI thread.
                    Task.Run(() =>
                     {
                         viewModel.ObjectDictionaryVM.Upload(progressVM, statusVM, numbers);
                     });

                    Operation.OpeartionProgressDialog(progressVM);

                    // 上载失败项报告
                    if (statusVM.Objects.Count > 0 && AppUser.Default.IsAdmin())
                        Operation.ObjectStatusDialog(statusVM);
                }
            }
        }
        /// <summary>
        /// 对象字典参数下载
        /// </summary>
        private void ObjectDictionary_DownloadSelection_Click(object sender, RoutedEventArgs e)
        {
            // If the selected items fail the check, nothing is downloaded.
            if (!viewModel.ObjectDictionaryVM.CheckDownloadSelectedItems()) return;

            ObjectDownloadViewModel progressVM = new ObjectDownloadViewModel(viewModel.ObjectDictionaryVM);
            progressVM.Title = "对象字典参数下载";

            // The download view model is filled with the objects to send before its dialog opens.
            viewModel.ObjectDictionaryVM.GetDownloadObject(progressVM);

            Operation.ObjectDownloadDialog(progressVM);
        }
        /// <summary>
        /// 对象字典参数比较
        /// </summary>
        private void ObjectDictionary_Compare_Click(object sender, RoutedEventArgs e)
        {
            // The compare view model is reinitialized on every open, so the window starts from
            // current state; the same holds for the copy window below.
            viewModel.ObjectDictionaryVM.CompareVM.InitializeVM();
            CompareView compareView = new CompareView(viewModel.ObjectDictionaryVM.CompareVM);
            compareView.Owner = Application.Current.MainWindow;
            compareView.WindowStyle = WindowStyle.ToolWindow;
            compareView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            compareView.ShowDialog();
        }

        /// <summary>
        /// 对象字典参数拷贝
        /// </summary>
        private void ObjectDictionary_Copy_Click(object sender, RoutedEventArgs e)
        {
            viewModel.ObjectDictionaryVM.CopyVM.InitializeVM();
            CopyView copyView = new CopyView(viewModel.ObjectDictionaryVM.CopyVM);
            copyView.Owner = Application.Current.MainWindow;
            copyView.WindowStyle = WindowStyle.ToolWindow;
            copyView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            copyView.ShowDialog();

        }

        /// <summary>
        /// 保存当前驱动器参数
        /// </summary>
        private void ObjectDictionary_Save_Click(object sender, RoutedEventArgs e)
        {
            SelectDeviceView deviceView = new SelectDeviceView();

            SelectDeviceViewModel vm = new SelectDeviceViewModel(viewModel.ConnectVM.Slaves);
            vm.OKCommand = new DelegateCommand(() =>
            {
                deviceView.DialogResult = true;
                deviceView.Close();
            });
            deviceView.DataContext = vm;

            deviceView.Owner = this;
            var ret = deviceView.ShowDialog();

            if (ret.Value)
            {
                var count = vm.Devices.Count(t => t.IsSelected);
                if (count > 0)
                {
                    // numbers is a deferred query, evaluated when SelectDevices enumerates it.
                    var numbers = vm.Devices.Where(dev => dev.IsSelected).Select(dev => dev.VM.Number);

                    Operation.SaveParameterWithProgress(viewModel.DeviceManager.SelectDevices(numbers));
                }
            }

        }

        /// <summary>
        /// 恢复出厂参数
        /// </summary>
        private void ObjectDictionary_Restore_Click(object sender, RoutedEventArgs e)
        {
            SelectDeviceView deviceView = new SelectDeviceView();

            SelectDeviceViewModel vm = new SelectDeviceViewModel(viewModel.ConnectVM.Slaves);
            vm.OKCommand = new DelegateCommand(() =>
            {
                deviceView.DialogResult = true;
                deviceView.Close();
            });
            deviceView.DataContext = vm;

            deviceView.Owner = this;
            var ret = deviceView.ShowDialog();

            if (ret.Value)
            {
                var count = vm.Devices.Count(t => t.IsSelected);
                if (count > 0)
                {
                    // Only selected slaves that are still online are restored; selected offline
                    // slaves are skipped without notice.
                    var numbers = vm.Devices.Where(dev => dev.IsSelected && SlaveStatusManager.Default.IsSlaveOnline(dev.VM.Number)).Select(dev => dev.VM.Number);

                    viewModel.ObjectDictionaryVM.RestoreDriverAsync(viewModel.DeviceManager.SelectDevices(numbers));
                }
            }
        }

        /// <summary>
        /// 对象字典工具
        /// </summary>
        private void RibbonMenuItem0_Click(object sender, RoutedEventArgs e)
        {
            //还未连接，没有从站信息
            if (viewModel.ConnectVM.Slaves.Count == 0)
                return;
            // One tool view model is shared, and IsShow keeps a second tool window from opening
            // while one is shown.
            var vm = viewModel.ObjectDictionaryToolVM;
            if (vm.IsShow)
            {
                return;
            }

            vm.SlavesVM = viewModel.ConnectVM.Slaves;
            // The guard above on Slaves.Count ensures index 0 exists. The tool starts on the first
            // slave and opens modeless.
            vm.SelectedSlave = viewModel.ConnectVM.Slaves[0];
            ObjectDictionaryTool window = new ObjectDictionaryTool(vm);
            window.Owner = System.Windows.Application.Current.MainWindow;
            window.Show();
        }

        #endregion
        #region 帮助菜单
        private void RibbonButtonHelp_Click(object sender, RoutedEventArgs e)
        {
            // The manual is resolved against the program's own folder and opened through its shell
            // file association.
            Process.Start(new ProcessStartInfo(Path.Combine(Operation.GetBinaryDirectory(),"EtherCAT调试软件 用户手册.pdf")) { UseShellExecute = true });
        }

        #endregion

        #region 关于

        private void RibbonButtonAbout_Click(object sender, RoutedEventArgs e)
        {
            About window = new About();
            window.ShowDialog();
        }

        #endregion

        private void RibbonWindow_Closed(object sender, EventArgs e)
        {
            // If MSController.Close throws, FreeNetwork is skipped, and both failures produce the
            // same message.
            try
            {
                // 释放运动模拟
                viewModel.MSController.Close();

                // 关闭网络
                viewModel.ConnectVM.FreeNetwork();
            }catch(Exception)
            {
                MessageBox.Show("网络断开失败!");
            }
        }

        private void ShowObjectDicRibbonTab(bool visiable)
        {
            if (visiable)
            {
                // IndexOf returns -1 when the tab is not in the ribbon; the tab then stays hidden
                // and the selection is unchanged.
                var index = ribbon.Tabs.IndexOf(objectDicTab);
                if (index != -1)
                {
                    objectDicTab.Visibility = Visibility.Visible;
                    ribbon.SelectedTabIndex = index;
                }
            }
            else
            {
                // Hidden (not Collapsed) keeps the tab's layout space. Selection moves back to the
                // first tab.
                objectDicTab.Visibility = Visibility.Hidden;
                ribbon.SelectedTabIndex = 0;
            }
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void ribbon_IsMinimizedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The logo is collapsed while the ribbon is minimized and shown otherwise.
            logo.Visibility = ribbon.IsMinimized ? Visibility.Collapsed : Visibility.Visible;
        }

        //灰
        private void ribbon_IsHitTestVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When the ribbon stops taking input, every document but the firmware page "4" is
            // disabled with it.
            var enabled = (bool)e.NewValue;

            viewController.Enable(enabled, "4");
        }

        private string GetFunctionName(int id)
        {
            // MultiDeviceAutoTuningController.Id is used as a case label, so it is a constant
            // distinct from 2 and 4. Any other id gives an empty name in the conflict message.
            switch (id)
            {
                case 2:
                    return "运动模拟";
                case MultiDeviceAutoTuningController.Id:
                    return "自整定";
                case 4:
                    return "固件升级";
                default:
                    return string.Empty;
            }
        }

        private bool CheckFunctionLock(int id)
        {
            // A function that already owns the lock may reopen without a prompt.
            if (id == _locker.LockId) return false;

            if (_locker.IsLock)
            {
                // The user chooses between keeping the running function (Cancel, which aborts the
                // caller) and closing it to open the new one (OK).
                if (MessageBox.Show($"{GetFunctionName(id)}与{GetFunctionName(_locker.LockId)}不能同时运行！ \n是否关闭{GetFunctionName(_locker.LockId)},并打开{GetFunctionName(id)}？", 
                "Node Master Studio", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel)
                {
                    return true;
                }

                Trace.TraceInformation($"Close Document {_locker.LockId}");

                // Closing the locking document lets its Closed or Closing handler release the lock
                // before the caller takes it. A document that refuses to close keeps the lock, and
                // the caller aborts.
                viewController.GetDocument(_locker.LockId.ToString()).Close();
                // The result is the lock state after the close attempt. Example: motion 2 holds
                // the lock and FOE_Click asks for 4; after OK, document "2" closes, its Closed
                // handler unlocks, false is returned, and FOE_Click goes on to lock 4. If firmware
                // holds the lock during an operation, its Closing cancels, the lock stays, and
                // true aborts the caller.
                return _locker.IsLock;
            }
            

            return false;
        }
    }
}
