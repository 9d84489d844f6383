/*
 * Runs the installer's install and remove custom actions, each on a fresh
 * single-threaded-apartment worker thread, while the calling action blocks until that worker
 * signals the shared event and then returns the result it stored. The session, worker and result
 * live in static fields, so only one action can run at a time. Install shows a form rooted at the
 * APPDIR property and maps its dialog result to success or failure. Remove only logs that path and
 * reports success.
 */
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Threading;
using System.Windows.Forms;

namespace AdminCustomInstallWixLib
{
    public class CustomActions
    {
        /// <summary>
        /// Reset as each action starts, so its wait lasts until its own worker has finished.
        /// </summary>
        private static readonly ManualResetEvent Done = new ManualResetEvent(initialState: false);
        /// <summary>
        /// Written by the worker before it sets Done, so the action reads it only after the wait
        /// returns.
        /// </summary>
        private static ActionResult _caResult;
        private static Session _session;
        private static Thread _worker;

        [CustomAction]
        public static ActionResult Install(Session session)
        {
            _session = session;
            Done.Reset();
            _worker = new Thread( InstallWorkerThread );

            // Windows Forms dialogs need a single-threaded apartment, and the apartment must be
            // chosen before the thread starts.
            _worker.SetApartmentState(ApartmentState.STA);
            _worker.Start();
            // Returns only once the worker's finally block has run, even if the worker threw.
            Done.WaitOne();

            return _caResult;
        }

        [CustomAction]
        public static ActionResult Remove(Session session)
        {
            _session = session;
            Done.Reset();
            _worker = new Thread( RemoveWorkerThread );

            _worker.SetApartmentState(ApartmentState.STA);
            _worker.Start();
            Done.WaitOne();

            return _caResult;
        }

        public static string RootDirectoryPath()
        {
            // Needs _session to have been set by Install or Remove first.
            return  _session["APPDIR"];
        }

        private static void InstallWorkerThread()
        {
            try
            {
                _session.Log("Custom Action::InstallWorkerThread() begins");
                var rootPath = RootDirectoryPath();
                _session.Log("Custom Action::FrmMain() rootPath=" + rootPath);

                var frmMain = new AdminCustomInstall.FrmMain(null)
                              {
                                  RootPath = rootPath
                              };
                var res = frmMain.ShowDialog();
                _session.Log(string.Format("Custom Action::ReturnCode={0}", res));
                // Any result other than OK, for example Cancel, fails the action.
                _caResult = res == DialogResult.OK ? ActionResult.Success : ActionResult.Failure;
                _session.Log("Custom Action::InstallWorkerThread() done");

            }
            catch (Exception e)
            {
                _caResult = ActionResult.Failure;
                _session.Log("Custom Action::Error: " + e.Message);
            }
            finally
            {
                // Set in finally so the waiting action never hangs when the worker throws.
                Done.Set();
            }
        }

        private static void RemoveWorkerThread()
        {

            try
            {
                _session.Log("Custom Action::RemoveWorkerThread() begins");

                var rootPath = RootDirectoryPath();
                _session.Log("Custom Action::Remove() rootPath=" + rootPath);

                _session.Log("Custom Action::Remove() database=" + rootPath);
                _session.Log("Custom Action::Remove() database login=" + rootPath);
                _session.Log("Custom Action::Remove() iis login=" + rootPath);
                _session.Log("Custom Action::Remove() cert=" + rootPath);

                // No removal work is done here.
                _caResult = ActionResult.Success;
                _session.Log("Custom Action::RemoveWorkerThread() done");
            }
            catch (Exception e)
            {
                _caResult = ActionResult.Failure;
                _session.Log("Custom Action::Error: " + e.Message);
            }
            finally
            {
                Done.Set();
            }
        }
    }
}
