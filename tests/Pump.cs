using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CWBaseDefinitions;
using Example;
using StandIns;

namespace Tests
{
    /// <summary>Loads the example's pump DTM into a frame stand-in, as the example's Main does.</summary>
    public class Pump
    {
        public readonly FrameContainer Frame = new FrameContainer();
        public readonly PumpDtm Dtm;

        public Pump(string device = "Pump A", params string[] protocols)
        {
            Dtm = new PumpDtm(PumpDtm.DefaultDataPath, protocols);
            // State changes may arrive on another thread, so the list is locked here and in
            // HasState. Subscribing before Load and InitNew catches the earliest states.
            Dtm.Delegates.DelegateStateChanged += (oldState, newState) => { lock (States) States.Add(newState); };
            Frame.Load(Dtm, "PUMP_1");
            Dtm.InitNew(device);
        }

        /// <summary>The states fired so far.</summary>
        public readonly List<FDT_STATE> States = new List<FDT_STATE>();

        public bool HasState(FDT_STATE state)
        {
            lock (States) return States.Contains(state);
        }

        /// <summary>Sets the device as the DTM's communication and connects; true when the DTM got online.</summary>
        public bool Connect(DeviceChannel device)
        {
            Dtm.SetCommunication(device);
            // Connect returning true is not enough; the test waits until ONLINE has been fired.
            return Dtm.Comm.Connect() && WaitFor(() => HasState(FDT_STATE.ONLINE));
        }

        public PumpBo Bo
        {
            get { return Dtm.Bo; }
        }

        public object Value(int var, DATASET dataset = DATASET.WRITE)
        {
            return Bo.GetObject(dataset, var).Value;
        }

        /// <summary>Runs the call and hands the first dialog that it shows to the answer.</summary>
        public static bool WithDialog(Func<bool> call, Action<Form> answer)
        {
            // A Windows Forms timer ticks on the UI thread, so it still runs while the call's
            // modal dialog pumps messages.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += delegate
                {
                    // Copied to an array because answering may close a form while OpenForms is
                    // being walked.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        // Stopped before answering, so a dialog still open at the next tick is not
                        // answered again.
                        timer.Stop();
                        answer(form);
                    }
                };
                timer.Start();
                return call();
            }
        }

        /// <summary>Waits until the condition holds; false when it did not within the time (ms).</summary>
        public static bool WaitFor(Func<bool> condition, int timeout = 5000)
        {
            // With timeout 0 the condition is still checked once.
            DateTime end = DateTime.Now.AddMilliseconds(timeout);
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(10);
            }
            return true;
        }
    }
}
