/*
 * Starts the Xamarin.Forms app. The constructor opens the local database file in the app data
 * folder and shows the welcome page. It then either alerts and exits on a database failure, or
 * wires the shared API client's callbacks to busy-state, error and login changes made on the main
 * thread. Static helpers wrap MainPage.DisplayAlert for information, error and yes/no prompts.
 * User properties read StorageUsers.Me, and notification entry points forward platform payloads to
 * the notification store, logging failures instead of throwing them.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using LearnAzure204.APIClient;
using LearnAzure204.DAL;
using LearnAzure204.Models;
using LearnAzure204.Services;
using LearnAzure204.Views;
using LearnAzure204.Views.Startup;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LearnAzure204
{
    public partial class App : Application
    {
        /// <summary>
        /// Set only by InitDB and read once by the constructor to choose between the fatal-error
        /// path and normal startup.
        /// </summary>
        private static bool _isDbInitialized = false;
        /// <summary>
        /// Holds the user-facing message built in InitDB; it stays null when the database opened
        /// without error.
        /// </summary>
        private static string _dbError = null;

        /// <summary>
        /// Yields an empty string, never null, when no user is stored or the stored email is null;
        /// PNID follows the same rule.
        /// </summary>
        public static string UserEmail => StorageUsers.Me?.email ?? "";
        public static string PNID => StorageUsers.Me?.account_id ?? "";
        public static bool IsClinicUser => StorageUsers.IsClinicUser;
        public static bool IsRegularUser => StorageUsers.IsRegularUser;
        public static bool IsFreeUser => StorageUsers.IsFreeUser;

        // for docs on flags see: https://docs.microsoft.com/en-us/xamarin/xamarin-forms/xaml/xaml-preprocessor
        static App()
        {
            // Runs once, before the first App instance is created, so the flag is in place before
            // any page is built.
            Device.SetFlags(new[] {"MediaElement_Experimental"});
        }        
        
        public App()
        {
            Logger.Log("Starting Application...");
            // Runs before anything else so that _isDbInitialized is settled by the time the
            // constructor checks it.
            InitDB();
            InitializeComponent();
            // A page is shown before the database check because the fatal alert is displayed
            // through MainPage.
            AppShell.Goto<WelcomePage>(null);

            // On a failed database start the app shows the stored message, exits once it is
            // dismissed (at once when there is no page) and wires no API callbacks.
            if (!_isDbInitialized)
            {
                Logger.Error(_dbError, null);
                (MainPage?.DisplayAlert("Fatal Error", _dbError, "OK") ?? Task.CompletedTask)
                    .ContinueWith(t => System.Environment.Exit(0));
                // Returning here skips InitApiEngine, so no API callbacks are set on this path.
                return;
            }
            
            InitApiEngine();
            Logger.Log("Application started");
        }

        private static void InitDB()
        {
            try
            {
                // For example, an app data folder of /data/app resolves to /data/app/main.db.
                string dbPath = Path.Combine(FileSystem.AppDataDirectory, "main.db");
                MainRepository.InitDatabase(dbPath);
                Logger.Log("Database initialized at " + dbPath);
                // Set only after InitDatabase returns; an exception jumps to the catch and leaves
                // the flag false.
                _isDbInitialized = true;
            }
            catch (Exception ex)
            {
                // Only the exception message goes into the alert text, while the logger receives
                // the full exception.
                _dbError = "Error initializing database - " + ex.Message;
                Logger.Error("Error initializing database", ex);
            }
        }
        
        private static void InitApiEngine()
        {
            Logger.Log("Initializing API engine...");
            // Each callback posts its work to the main thread, so the API client may call it from
            // any thread. Current.MainPage is read when that work runs, so it affects whichever
            // page is shown at that moment.
            Api.Instance.BlockUI = () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Current.MainPage.IsBusy = true;
                    Current.MainPage.IsEnabled = false;
                });
            };

            Api.Instance.UnblockUI = () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Current.MainPage.IsBusy = false;
                    Current.MainPage.IsEnabled = true;
                });
            };
            
            // A null response falls back to a generic connection message, and Error both logs the
            // text and shows it.
            Api.Instance.ShowError = resp =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Error(resp?.message ?? "Unable to connect to server or server error.", "Error", "OK");
                });
            };
            
            Api.Instance.GotoLogin = () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    AppShell.Goto<LoginPage>(null);
                });
            };
        }

        private static void LogDiagnosticInfo()
        {
            try
            {
                // The viewport is the pixel size divided by density; for example, 1080x1920 at
                // density 3 gives 360x640.
                var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
                var density = mainDisplayInfo.Density;
                Logger.Log($@"Device information:
                    Device Model: {DeviceInfo.Model}  ({DeviceInfo.Idiom} / {DeviceInfo.DeviceType})
                    Device Manufacturer: {DeviceInfo.Manufacturer}
                    Device Name: {DeviceInfo.Name}                    
                    OS: {DeviceInfo.Platform} v{DeviceInfo.Version} 
                    Screen size: {mainDisplayInfo.Width}x{mainDisplayInfo.Height}
                    Viewport: {mainDisplayInfo.Width / density}x{mainDisplayInfo.Height / density}");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs after the constructor: it sets up the offline popup, logs device details, then
        /// passes the device name to AC.Init.
        /// </summary>
        protected override void OnStart()
        {
            Logger.Debug("OnStart");
            OfflinePopup.Init();
            LogDiagnosticInfo();            
            AC.Init(DeviceInfo.Name);
        }

        protected override void OnSleep()
        {
            Logger.Debug("OnSleep");
        }

        protected override void OnResume()
        {
            Logger.Debug("OnResume");
        }

        /// <summary>
        /// Does not wait for the dialog, and the catch only covers exceptions thrown before the
        /// dialog task is returned, such as a null MainPage.
        /// </summary>
        public static void Alert(string text, string title = "Information", string ok = "OK")
        {
            try
            {
                App.Current.MainPage.DisplayAlert(title, text, ok);
            }
            catch (Exception ex)
            {
            }
        }
        
        /// <summary>
        /// Awaiting inside means failures of the dialog task are caught too, but the void return
        /// means callers cannot wait for it to close.
        /// </summary>
        public static async void AlertAsync(string text, string title = "Information", string ok = "OK")
        {
            try
            {
                await App.Current.MainPage.DisplayAlert(title, text, ok);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Does nothing when the condition holds; otherwise the message is logged and shown through
        /// Error.
        /// </summary>
        public static void Assert(bool condition, string message)
        {
            if (condition)
                return;
            
            Logger.Error(message, null);
            Error(message);
        }

        /// <summary>
        /// Logs the text, then shows it through Alert with an Error title, so display failures are
        /// swallowed there.
        /// </summary>
        public static void Error(string text, string title = "Error", string ok = "OK")
        {
            Logger.Error(text, null);
           Alert(text, title, ok);
        }

        /// <summary>
        /// Returns at once; the continuation reads the button choice and posts the matching action
        /// to the main thread, skipping null actions.
        /// </summary>
        public static void Ask(string message, Action onYesAction = null, Action actionOnNo = null)
        {
            Application.Current.MainPage.DisplayAlert("Confirm", message, "Yes", "No")
                .ContinueWith(t =>
                {
                    if (t.Result)
                        Device.InvokeOnMainThreadAsync(() =>
                        {
                            onYesAction?.Invoke();
                        });
                    else
                        Device.InvokeOnMainThreadAsync(() =>
                        {
                            actionOnNo?.Invoke();
                        });
                });
            
        }

        /// <summary>
        /// Completes with true only when Yes is pressed; the continuation copies the choice before
        /// the method returns it.
        /// </summary>
        public static async Task<bool> AskAsync(string message)
        {
            bool result = false;
            await Application.Current.MainPage.DisplayAlert("Confirm", message, "Yes", "No")
                .ContinueWith(t =>
                {
                    result = t.Result;
                });
            return result;
        }

        /// <summary>
        /// Exceptions from the notification store are logged with the raw payload and not rethrown
        /// to the platform caller.
        /// </summary>
        public static void Add_iOS_NotificationPayload(string payload, bool onClick)
        {
            try
            {
                Logger.Log("App.Add_iOS_NotificationPayload CALL - " + onClick);
                StorageNotifications.Instance.AddNotificaiton_iOS(payload, onClick);
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to handle notification's payload - " + payload, ex);
            }
        }

        /// <summary>
        /// Like the iOS entry point, it logs the message, type and url, forwards them with the
        /// clicked flag, and logs any failure.
        /// </summary>
        public static void AddAndroidNotificationPayload(string message, string type, string url, bool clicked = false)
        {
            try
            {
                Logger.Log("AddAndroidNotificationPayload: " + message + "\r\n" + type + "\r\n" + url);
                StorageNotifications.Instance.AddNotificaiton_Android(message, type, url, clicked);
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to handle notification's payload - " + message, ex);
            }
        }
    }
}
