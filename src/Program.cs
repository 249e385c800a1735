using System;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
namespace Shishi{internal static class Program{[STAThread]public static void Main(){bool start;using(new Mutex(true,@"Local\EVVITEC.Shishi.Desktop.v1."+WindowsIdentity.GetCurrent().User.Value,out start))if(!start)MessageBox.Show("拾时已在运行，请从任务栏或通知区域打开。","拾时");else try{Thread.CurrentThread.CurrentCulture=CultureInfo.GetCultureInfo("zh-CN");var app=new Application{ShutdownMode=ShutdownMode.OnMainWindowClose};app.DispatcherUnhandledException+=delegate(object s,DispatcherUnhandledExceptionEventArgs e){e.Handled=true;MessageBox.Show("当前操作意外中断，请重新打开拾时核实数据。","拾时");app.Shutdown(1);};var desk=new Desk(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"Ixnenia","Shishi","v1"));desk.Loaded+=delegate{desk.Welcome();};app.Run(desk);}catch{MessageBox.Show("无法启动拾时，请确认系统已安装 .NET Framework 4.8，并具有本机数据目录访问权限。","拾时");}}}}
