/*
 * Turns app and speed-test notifications into named analytics events with string attributes, and
 * hands each one to AnalyticsFactory.addEvent. The constructor subscribes to MessageKit
 * notifications. Share, delete, upload-failure and upload-success notifications go straight to
 * their handlers. The test-runner-ready notification instead hooks start, error and end handlers
 * onto the runner it carries. The test-lifecycle events share one attribute set, which
 * createAttributes builds from the client config and from the server remembered when the runner
 * became ready, so those handlers depend on addHandlers having run first.
 */
using System.Collections.Generic;
using UnityEngine;

using Jalvevan.Store;
using Jalvevan.Store.DataModel;
using Jalvevan.SharedSuite;
using Jalvevan.SharedSuite.Generated;
using static Jalvevan.SharedSuite.ProgressListener;
using Jalvevan.Server.Config.Generated;
using Jalvevan.Util;

using Prime31.MessageKit;

namespace Jalvevan.Analytics
{
    public class AnalyticsEventRecorder
    {
        /// <summary>
        /// Server of the latest runner seen by addHandlers. createAttributes reads it for every
        /// test-lifecycle event, and a later ready notification replaces it.
        /// </summary>
        settingsServersServer server;

        public AnalyticsEventRecorder(ResultPersistenceManager persistence)
        {
            // Each ready notification attaches handlers to the runner it carries. If several
            // runners announce themselves, each gets its own handlers, and the server stored last
            // is the one used.
            MessageKit<TestRunner>.addObserver((int)Notifications.TestRunnerReady,
                                               delegate (TestRunner runner)
                                               {
                                                   addHandlers(runner);
                                               });
            MessageKit<JalvevanResult>.addObserver(AppEvent.GAUGE_SHARE, onShare);
            MessageKit<JalvevanResult>.addObserver(25, onDelete);
            MessageKit<string>.addObserver(60, onUploadFailed);
            MessageKit<JSONResult>.addObserver(61, onUploadSuccess);
        }

        private void onUploadFailed(string message)
        {
            string eventKey = "failUploadTest";
            var attrs = new Dictionary<string, string>();
            attrs.Add("message", message);
            AnalyticsFactory.addEvent(eventKey, attrs);
        }

        private void onUploadSuccess(JSONResult result)
        {
            string eventKey = "uploadTest";
            var attrs = new Dictionary<string, string>();
            // Download, Upload and Latency may each be missing. A null result or null value is
            // sent as an empty string, so all three keys are always present.
            attrs.Add("resultDownload", result != null && result.Download != null ? result.Download.ToString() : string.Empty);
            attrs.Add("resultUpload", result != null && result.Upload != null ? result.Upload.ToString() : string.Empty);
            attrs.Add("resultPing", result != null && result.Latency != null ? result.Latency.ToString() : string.Empty);
            AnalyticsFactory.addEvent(eventKey, attrs);
        }

        private void onDelete(JalvevanResult result)
        {
            string eventKey = "deleteResults";
            var attrs = new Dictionary<string, string>();
            // Expects a non-null result whose Download, Upload and Latency can be converted with
            // ToString.
            attrs.Add("resultId", result.Id.ToString());
            attrs.Add("resultDownload", result.Download.ToString());
            attrs.Add("resultUpload", result.Upload.ToString());
            attrs.Add("resultPing", result.Latency.ToString());
            AnalyticsFactory.addEvent(eventKey, attrs);
        }

        private void onShare(JalvevanResult result)
        {
            string eventKey = "tapTestShare";
            var attrs = new Dictionary<string, string>();
            attrs.Add("resultId", result.Id.ToString());
            attrs.Add("resultDownload", result.Download.ToString());
            attrs.Add("resultUpload", result.Upload.ToString());
            attrs.Add("resultPing", result.Latency.ToString());
            AnalyticsFactory.addEvent(eventKey, attrs);
        }

        /// <summary>
        /// The runner's server is stored before the handlers are registered, so every handler that
        /// calls createAttributes sees the server of this runner.
        /// </summary>
        void addHandlers(TestRunner runner) 
        {
            server = runner.Server;
            runner.addStartHandler(startedHandler);
            runner.addErrorHandler(erroredHandler);
            runner.addEndHandler(endHandler);
        }

        #region Handlers

        void startedHandler(TestEvent evt, Suite suite)
        {
            // Only the start of the latency stage counts as the test beginning. Start events of
            // other stages send nothing.
            if (evt == TestEvent.Latency) 
            {
                var attrs = createAttributes(server);
                AnalyticsFactory.addEvent("beginTest", attrs);
            }
        }

        void endHandler(TestEvent evt, Suite suite, Reading reading, settingsConfig config)
        {
            // Only the end of the upload stage is reported as test completion. Ends of other
            // stages send nothing.
            if (evt == TestEvent.Upload)
            {
                var attrs = createAttributes(server);
                AnalyticsFactory.addEvent("completeTest", attrs);
            }
        }

        void erroredHandler(TestEvent evt, Suite suite, JalvevanEngineException ex)
        {
            // Unlike start and end, an error in any stage reports failTest. It adds the
            // exception's code and message to the shared server and client attributes.
            var attrs = createAttributes(server);
            attrs.Add("errorCode", ex.Code.ToString());
            attrs.Add("message", ex.Message);
            AnalyticsFactory.addEvent("failTest", attrs);
        }
        #endregion

        Dictionary<string,string> createAttributes(settingsServersServer server)
        {
            // Client data is fetched from the global configuration for each event. Mapping as
            // written: server.name is sent as serverLocation and server.sponsor as serverName.
            settingsClient client = GlobalTestConfiguration.Instance.GetServerConfigClient();
            var attributes = new Dictionary<string, string>();
            attributes.Add("ispName", client.isp);
            attributes.Add("ispId", client.ispId);
            attributes.Add("serverId", server.id);
            attributes.Add("serverLocation", server.name);
            attributes.Add("serverName", server.sponsor);
            return attributes;
        }
    }

}
