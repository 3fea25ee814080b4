using Jalvevan.Analytics;
using Jalvevan.Server.Config.Generated;
using Jalvevan.SharedSuite.Generated;
using Jalvevan.Util;
using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Jalvevan.SharedSuite
{
    /// <summary>
    /// Monitors jalvevan progress, fires off Unity events when tests start, complete or error
    /// Also contains handlers for all other ISuite events: complete, error, etc
    /// </summary>
    public class ProgressListener : IProgressListener
    {
        // Delegate function definitions
        public delegate void TestEventStartHandler(TestEvent evt, Suite suite);
        public delegate void TestEventProgressHandler(TestEvent evt, Suite suite, Reading reading);
        public delegate void TestEventEndHandler(TestEvent evt, Suite suite, Reading reading, settingsConfig config);
        public delegate void TestEventErrorHandler(TestEvent evt, Suite suite, JalvevanEngineException ex);
        public delegate void TestEventIpLookupHandler(string serverIp, IpInfo info);


        // Events
        // Event that is fired when any new jalvevan event (latency, download, upload) test is started
        public event TestEventStartHandler TestEventStarted = delegate { };
        // Event that is fired frequently while a jalvevan (latency, download, upload) is in progress
        public event TestEventProgressHandler TestEventProgressed = delegate { };
        // Event that is fired when a jalvevan (latency, download, upload) test has completed
        public event TestEventEndHandler TestEventEnded = delegate { };
        // Event that is fired when a jalvevan error occurs
        public event TestEventErrorHandler TestEventErrored = delegate { };
        // Event that is fired when WAN IP details are found for the test server
        public event TestEventIpLookupHandler TestEventIpLookup = delegate { };


        public enum TestEvent { Latency, Download, Upload }

        private TestEvent currentTestEvent;
        private bool isEventReported = false;

        // Used for getting internet and external IP address and lat/long
        private settingsConfig config;

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="config">Must be a deep clone of settings_cache.xml for end-to-end synchronous progress events</param>
        public ProgressListener(settingsConfig config)
        {
            this.config = config;
        }

        /// <summary>
        /// The stage is detected and start listeners are fired only on the first progress call
        /// after each complete, which resets isEventReported.
        /// </summary>
        public override void progress(Suite suite, Reading reading)
        {
            if (!isEventReported)
            {
                switch (suite.getCurrentStageType())
                {
                    case StageType.StageTypeLatency:
                        currentTestEvent = TestEvent.Latency;
                        break;
                    case StageType.StageTypeDownload:
                        currentTestEvent = TestEvent.Download;
                        break;
                    case StageType.StageTypeUpload:
                        currentTestEvent = TestEvent.Upload;
                        break;
                    // On an unrecognized stage the previous currentTestEvent is kept, and the
                    // start event is still fired with it.
                    default:
                        TestEventErrored.Invoke(currentTestEvent, suite, new JalvevanEngineException(-1, "Unknown stage completed"));
                        break;
                }

                // TestEventStart should only be fired once for the Upload test progress, since the conversation with the server duplicates steps to remove server DSCP buffer dearation
                // Once for each latency, download, or upload test
                foreach (var func in this.TestEventStarted.GetInvocationList())
                {
                    try
                    {
                        (func as TestEventStartHandler)(currentTestEvent, suite);
                    }
                    catch (Exception ex)
                    {
                        AnalyticsFactory.Tracker.logMessage("ProgressListener:" + ex.Message + ": " + ex.StackTrace);
                    }
                }
                // Prevent TestEventStarted from being invoked again during this test session
                isEventReported = true;
            }

            // TestEventProgress is fired frequently and repeatedly throughout the Upload test, including the additional conversation steps
            // with the server designed to remove server DSCP buffer deallocation
            foreach (var func in this.TestEventProgressed.GetInvocationList())
            {
                try
                {
                    (func as TestEventProgressHandler)(currentTestEvent, suite, reading);
                }
                catch (Exception ex)
                {
                    AnalyticsFactory.Tracker.logMessage("ProgressListener:" + ex.Message + ": " + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// The config passed on here is the one this listener was constructed with.
        /// </summary>
        public override void complete(Suite suite, Reading reading)
        {
            // Do not use suite.server() to return server information (getServer was deprecated)
            // Instead use the library settings file, which contains the fully hydrated ServerSelection configuration.
            foreach (var func in this.TestEventEnded.GetInvocationList())
            {
                try
                {
                    (func as TestEventEndHandler)(currentTestEvent, suite, reading, config);
                }
                catch (Exception ex)
                {
                    AnalyticsFactory.Tracker.logMessage("CompleteListener:" + ex.Message + ": " + ex.StackTrace);
                }
            }

            // Resetting this lets the next stage fire its start event.
            isEventReported = false;
        }

        public override void ipLookupComplete(Suite suite, string serverIp, IpInfo ipInfo)
        {
            // Lookups with no internal address are dropped without notifying listeners.
            if (ipInfo == null || ipInfo.internal_ == null)
            {
                return;
            }
            // As in error, and unlike the stage events, these Invoke calls are not guarded, so a
            // throwing handler propagates into the suite.
            TestEventIpLookup.Invoke(new string(serverIp.ToCharArray()), ipInfo);
        }

        public override void error(Suite suite, Error error)
        {
            string errorDescriptionStr = string.Empty;
            JalvevanEngineException engineException;
            try
            {
                // The description is copied into a new managed string; if the copy throws, the
                // catch sends a generic message instead. Listeners are called once, after it.
                errorDescriptionStr = new string(error.description.ToCharArray());
                engineException = new JalvevanEngineException(error.code, errorDescriptionStr);
            }
            catch (System.Exception)
            {
                //this happens sometimes where "error.description" is VectorByte or null, so recover by sending a simple ex with what we have
                engineException = new JalvevanEngineException(error.code, "test failed");
            }
            TestEventErrored.Invoke(currentTestEvent, suite, engineException);

            if(!string.IsNullOrEmpty(errorDescriptionStr))
            {
                AnalyticsFactory.Tracker.logMessage(string.Format("SuiteError:{0}:{1}", error.code, errorDescriptionStr));
            } else {
                AnalyticsFactory.Tracker.logMessage(string.Format("SuiteError:{0}", error.code));
            }
            // The code is captured into a local so the background task does not keep the suite's
            // error object alive.
            int localErrorCode = error.code;
            Task.Factory.StartNew(() =>
            {
                Debug.Log(string.Format("SSS Error: {0}", localErrorCode));
            });
            
        }

        public override void invalidTimestamp(Suite suite, InvalidTimestampNotice notice)
        {
        }

        public override void serverVersion(Suite arg0, uint major, uint minor, uint patch, string buildString)
        {
        }

        /// <summary>
        /// Replaces every event with a no-op delegate so invocations never see null.
        /// </summary>
        public void removeAllListeners()
        {
            TestEventErrored = delegate { };
            TestEventStarted = delegate { };
            TestEventEnded = delegate { };
            TestEventProgressed = delegate { };
            TestEventIpLookup = delegate { };
        }
    }
}
