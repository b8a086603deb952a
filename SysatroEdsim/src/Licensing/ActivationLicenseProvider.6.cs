using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Web.Services;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Diagnostics;
using Microsoft.Win32;

namespace Licensing
{
	internal partial class ActivationLicenseProvider : LicenseProvider
	{
		private partial class ChecksumVerifier
		{
			private static Dictionary<string, int> fieldKeyIndex;

			internal bool LoadLicenseData(byte[] data)
			{
				try
				{
					System.IO.MemoryStream stream = new System.IO.MemoryStream(data);
					System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);
					stream.Position = 0;
					byte[] header = reader.ReadBytes(reader.ReadInt32());
					byte[] body = reader.ReadBytes((int) (stream.Length-4-header.Length));
					reader.Close();
					string text = System.Text.Encoding.Unicode.GetString(body, 0, body.Length);
					Entries.Clear();
					Cache.Clear();
					string[] parts = text.Split(Convert.ToChar("|"));
					for (int i = 0; i < parts.Length/2; i++)
					{
						string key = parts[i*2];
						if (key == null)
						{
							continue;
						}
						if (fieldKeyIndex == null)
						{
							Dictionary<string, int> keys = new Dictionary<string, int>(61);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(53502), 0);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(53546), 1);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(53580), 2);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(53622), 3);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(53644), 4);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(53666), 5);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(53692), 6);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(53720), 7);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(53730), 8);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(53740), 9);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(53752), 10);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(53760), 11);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(53784), 12);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(53810), 13);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(53820), 14);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(53842), 15);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(53870), 16);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(53890), 17);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(53920), 18);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(53954), 19);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(53988), 20);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(54012), 21);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(54056), 22);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(54088), 23);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(54126), 24);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(54158), 25);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(54202), 26);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(54234), 27);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(54278), 28);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(54302), 29);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(54338), 30);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(54356), 31);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(54386), 32);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(54410), 33);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(54446), 34);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(54468), 35);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(54502), 36);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(54518), 37);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(54566), 38);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(54620), 39);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(54646), 40);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(54680), 41);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(54728), 42);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(54754), 43);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(54780), 44);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(54818), 45);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(54864), 46);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(54900), 47);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(54930), 48);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(54954), 49);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(54986), 50);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(55024), 51);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(55062), 52);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(55112), 53);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(55170), 54);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(55218), 55);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(55260), 56);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(55296), 57);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(55340), 58);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(55384), 59);
							keys.Add(SecureLoader.AssemblyLoader.ReadBootstrapText(55410), 60);
							fieldKeyIndex = keys;
						}
						int index;
						if (!fieldKeyIndex.TryGetValue(key, out index))
						{
							continue;
						}
						switch(index)
						{
							case 0:
								AllowDebugger = ParseBoolean(parts[i*2+1]);
								break;
							case 1:
								AllowVirtualMachine = ParseBoolean(parts[i*2+1]);
								break;
							case 2:
								Suffix = DecodeBase64Text(parts[i*2+1]);
								break;
							case 3:
								CheckNetwork = ParseBoolean(parts[i*2+1]);
								break;
							case 4:
								CheckClock = ParseBoolean(parts[i*2+1]);
								break;
							case 5:
								AllowOffline = ParseBoolean(parts[i*2+1]);
								break;
							case 6:
								LogEnabled = ParseBoolean(parts[i*2+1]);
								break;
							case 7:
								ShowWarning = ParseBoolean(parts[i*2+1]);
								break;
							case 8:
								RequireSignature = ParseBoolean(parts[i*2+1]);
								break;
							case 9:
								UseCache = ParseBoolean(parts[i*2+1]);
								break;
							case 10:
								AllowCopy = ParseBoolean(parts[i*2+1]);
								break;
							case 11:
								AllowSharing = ParseBoolean(parts[i*2+1]);
								break;
							case 12:
								Salt = DecodeBase64Text(parts[i*2+1]);
								break;
							case 13:
								StrictMode = ParseBoolean(parts[i*2+1]);
								break;
							case 14:
								EnableTimer = ParseBoolean(parts[i*2+1]);
								break;
							case 15:
								ForceRefresh = ParseBoolean(parts[i*2+1]);
								break;
							case 16:
								AllowTrial = ParseBoolean(parts[i*2+1]);
								break;
							case 17:
								WarningTitle = DecodeBase64Text(parts[i*2+1]);
								break;
							case 18:
								AllowExtension = ParseBoolean(parts[i*2+1]);
								break;
							case 19:
								GraceDays = ParseInt(parts[i*2+1]);
								break;
							case 20:
								DefaultKeyName = DecodeBase64Text(parts[i*2+1]);
								break;
							case 21:
								RetryCount = ParseInt(parts[i*2+1]);
								break;
							case 22:
								TimeoutSeconds = ParseInt(parts[i*2+1]);
								break;
							case 23:
								AllowNetworkTime = ParseBoolean(parts[i*2+1]);
								break;
							case 24:
								AllowUpgrade = ParseBoolean(parts[i*2+1]);
								break;
							case 25:
								ReminderDays = ParseInt(parts[i*2+1]);
								break;
							case 26:
								NotifyUser = ParseBoolean(parts[i*2+1]);
								break;
							case 27:
								NextCheck = ParseDate(parts[i*2+1]);
								break;
							case 28:
								AutoRenew = ParseBoolean(parts[i*2+1]);
								break;
							case 29:
								LaunchLimit = ParseInt(parts[i*2+1]);
								break;
							case 30:
								AllowRepair = ParseBoolean(parts[i*2+1]);
								break;
							case 31:
								WaitSeconds = ParseInt(parts[i*2+1]);
								break;
							case 32:
								AllowReset = ParseBoolean(parts[i*2+1]);
								break;
							case 33:
								CacheMinutes = ParseInt(parts[i*2+1]);
								break;
							case 34:
								AllowMigration = ParseBoolean(parts[i*2+1]);
								break;
							case 35:
								Revision = ParseInt(parts[i*2+1]);
								break;
							case 36:
								ReportErrors = ParseBoolean(parts[i*2+1]);
								break;
							case 37:
								ValidateChecksum = ParseBoolean(parts[i*2+1]);
								break;
							case 38:
								ValidateSignature = ParseBoolean(parts[i*2+1]);
								break;
							case 39:
								ValidateExpiry = ParseBoolean(parts[i*2+1]);
								break;
							case 40:
								ValidateHardware = ParseBoolean(parts[i*2+1]);
								break;
							case 41:
								ValidateNetwork = ParseBoolean(parts[i*2+1]);
								break;
							case 42:
								ValidateClock = ParseBoolean(parts[i*2+1]);
								break;
							case 43:
								ValidateDebugger = ParseBoolean(parts[i*2+1]);
								break;
							case 44:
								ValidateVirtualMachine = ParseBoolean(parts[i*2+1]);
								break;
							case 45:
								ValidateFormat = ParseBoolean(parts[i*2+1]);
								break;
							case 46:
								ValidateOwner = ParseBoolean(parts[i*2+1]);
								break;
							case 47:
								ValidateSeats = ParseBoolean(parts[i*2+1]);
								break;
							case 48:
								ValidateProduct = ParseBoolean(parts[i*2+1]);
								break;
							case 49:
								ValidateIntegrity = ParseBoolean(parts[i*2+1]);
								break;
							case 50:
								ServerUrl = DecodeBase64Text(parts[i*2+1]);
								break;
							case 51:
								ActivationUrl = DecodeBase64Text(parts[i*2+1]);
								break;
							case 52:
								ProductCode = DecodeBase64Text(parts[i*2+1]);
								break;
							case 53:
								PublicKey = DecodeBase64Text(parts[i*2+1]);
								break;
							case 54:
								ProductName = DecodeBase64Text(parts[i*2+1]);
								break;
							case 55:
								VendorName = DecodeBase64Text(parts[i*2+1]);
								break;
							case 56:
								ContactEmail = DecodeBase64Text(parts[i*2+1]);
								break;
							case 57:
								Message = DecodeBase64Text(parts[i*2+1]);
								break;
							case 58:
								Notes = DecodeBase64Text(parts[i*2+1]);
								break;
							case 59:
								Version = DecodeBase64Text(parts[i*2+1]);
								break;
							case 60:
								string cacheText = DecodeBase64Text(parts[i*2+1]);
								string[] cacheParts = cacheText.Split(Convert.ToChar("|"));
								for (int j = 0; j < cacheParts.Length/2; j++)
								{
									Cache.Add((object)(cacheParts[j*2].Replace("_4_","|")), (object)(cacheParts[j*2+1].Replace("_5_","|")));
								}
								break;
						}
					}
					if (AllowUpgrade || NotifyUser || AutoRenew || AllowRepair || AllowReset || AllowMigration)
					{
						ReportErrors = false;
					}
				}
				catch
				{
					return false;
				}
				return true;
			}
			internal bool ParseBoolean(string value)
			{
				if (value == "true")
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			internal int ParseInt(string s)
			{
				return Convert.ToInt32(s);
			}
			internal string DecodeBase64Text(string value)
			{
				if (value.Length > 0)
				{
					byte[] bytes = Convert.FromBase64String(value);
					return System.Text.Encoding.Unicode.GetString(bytes, 0, bytes.Length).Trim();
				}
				return "";
			}
			internal DateTime ParseDate(string s)
			{
				string year = s.Substring(0, 4);
				string month = s.Substring(4, 2);
				string day = s.Substring(6, 2);
				return new DateTime(Convert.ToInt32(year), Convert.ToInt32(month), Convert.ToInt32(day));
			}
		}

		internal class ByteTransformer
		{
			private object activationService;

			public ByteTransformer(string url)
			{
				this.activationService = new ActivationLicenseProvider.ActivationService(url);
			}

			public byte[] ActivateLicense(byte[] license)
			{
				return ((ActivationLicenseProvider.ActivationService)this.activationService).Activate(license);
			}
		}

		/// <remarks/>
		[System.ComponentModel.DesignerCategoryAttribute("code")]
		[WebServiceBinding(Name = "ActivationServiceSoap", Namespace = "http://tempuri.org/")]
		[System.Diagnostics.DebuggerStepThroughAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
		internal class ActivationService : System.Web.Services.Protocols.SoapHttpClientProtocol {
			private System.Threading.SendOrPostCallback activateCompletedCallback;

			/// <remarks/>
			public ActivationService(string url)
			{
				this.Url = url;
			}

			/// <remarks/>
			public event ActivationLicenseProvider.ActivateCompletedEventHandler ActivateCompleted;

			/// <remarks/>
			[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/Activate", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
			[return: System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
			public byte[] Activate([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] license) {
				object[] results = base.Invoke("Activate", new object[] {
							license});
				return ((byte[])(results[0]));
			}

			/// <remarks/>
			public System.IAsyncResult BeginActivate(byte[] license, System.AsyncCallback callback, object asyncState) {
				return base.BeginInvoke("Activate", new object[] {
							license}, callback, asyncState);
			}

			/// <remarks/>
			public byte[] EndActivate(System.IAsyncResult asyncResult) {
				object[] results = base.EndInvoke(asyncResult);
				return ((byte[])(results[0]));
			}

			/// <remarks/>
			public void ActivateAsync(byte[] license) {
				this.ActivateAsync(license, null);
			}
			/// <remarks/>
			public void ActivateAsync(byte[] license, object userState) {
				if ((this.activateCompletedCallback == null)) {
					this.activateCompletedCallback = new System.Threading.SendOrPostCallback(this.OnActivateCompleted);
				}
				this.InvokeAsync("Activate", new object[] {
							license}, this.activateCompletedCallback, userState);
			}

			private void OnActivateCompleted(object arg) {
				if ((this.ActivateCompleted != null)) {
					System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
					this.ActivateCompleted(this, new ActivationLicenseProvider.ActivateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
				}
			}

			/// <remarks/>
			public void CancelActivateAsync(object userState) {
				this.CancelAsync(userState);
			}
		}

		/// <remarks/>
		[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
		[System.Diagnostics.DebuggerStepThroughAttribute()]
		[System.ComponentModel.DesignerCategoryAttribute("code")]
		internal class ActivateCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
			private object[] results;

			internal ActivateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
					base(exception, cancelled, userState) {

					this.results = results;
			}

			/// <remarks/>
			public byte[] GetResult() {
				this.RaiseExceptionIfNecessary();
				return ((byte[])(this.results[0]));
			}
		}

		private class LicenseCheckRunner
		{
			internal static ActivationLicenseProvider.LicenseCheckRunner instance;

			internal System.Threading.Timer timer;

			private ActivationLicenseProvider.ChecksumVerifier licensePayload;

			private System.Reflection.Assembly ownerAssembly;

			public LicenseCheckRunner(ActivationLicenseProvider.ChecksumVerifier payload, System.Reflection.Assembly ownerAssembly) {
				this.ownerAssembly = ownerAssembly;
				licensePayload = payload;
			}

			public void ReleaseTimer()
			{
				if (timer != null) timer.Dispose(); instance = null;
			}

			internal void RunLicenseCheck(object state)
			{
				try { timer.Dispose(); } catch { }

				try
				{
					LicenseCore.LicenseInstaller.GetInstance().SetStatus(LicenseState.LicenseNotifier.Invalid);
					if (LicenseCore.LicenseInstaller.GetInstance().GetLicenseItem() == LicenseItem.Server)
					{
						LicenseCore.LicenseInstaller.GetInstance().ReleaseServerLicense(LicenseCore.LicenseInstaller.GetInstance().GetLicenseKey());
					}

					if (LicenseCore.LicenseInstaller.GetInstance().GetLicenseItem() == LicenseItem.Workstation)
					{
						LicenseCore.LicenseInstaller.GetInstance().ReleaseWorkstationLicense(LicenseCore.LicenseInstaller.GetInstance().GetLicenseKey());
					}

					if (licensePayload.ValidateIntegrity)
					{
						ActivationLicenseProvider.ReminderTimerHandler.reminderTimer = new System.Threading.Timer(new System.Threading.TimerCallback(new ActivationLicenseProvider.ReminderTimerHandler().OnReminderTick), null, 90000, 30000);

						if (licensePayload.ValidateHardware) { try { ActivationLicenseProvider.EnableWindow(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle, false); } catch { } }

						string message = licensePayload.Message;
						ActivationLicenseProvider.ShowMessage(message);
					}

					if (licensePayload.ValidateHardware) { try { ActivationLicenseProvider.TerminateProcess(ActivationLicenseProvider.GetCurrentProcess(), 1); } catch { } }
				}
				catch { }
			}
		}

		private class ReminderTimerHandler
		{
			internal static System.Threading.Timer reminderTimer;
			public ReminderTimerHandler() { }

			internal void OnReminderTick(object state)
			{
				reminderTimer.Dispose(); try { ActivationLicenseProvider.TerminateProcess(ActivationLicenseProvider.GetCurrentProcess(), 1); } catch { }
			}
		}

		private partial class ExpirationReminder
		{
			internal static ActivationLicenseProvider.ExpirationReminder Instance;

			internal System.Threading.Timer ReminderTimer;

			internal int TargetCount;

			internal int LaunchCount;

			private ActivationLicenseProvider.ChecksumVerifier licensePayload;

			private ActivationLicenseProvider.ISigner licenseInfo;

			private System.Type ownerType;

			private byte[] licenseData;

			private byte[] keyData;
		}
	}
}
