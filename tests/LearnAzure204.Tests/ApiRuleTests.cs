/*
 * Checks how Api.Instance reports a failed call by replacing its BlockUI, UnblockUI, ShowError and
 * GotoLogin delegates with recorders, making one failing call and comparing the ordered event
 * list. Calls given an IUIBridge are framed by the bridge's "block" and "unblock", while
 * SearchPage, called without one, is framed by the whole-UI delegates instead.
 */
using System.Collections.Generic;
using LearnAzure204.APIClient;
using Xunit;

namespace LearnAzure204.Tests
{
    /// <summary>
    /// The API client's error paths: what it hands to ShowError and GotoLogin, and the blocking
    /// around each call. The callbacks are recorded here and put back afterwards.
    /// </summary>
    [Collection("Rules")]
    public class ApiRuleTests
    {
        /// <summary>
        /// Holds the ordered events that each test asserts on.
        /// </summary>
        readonly List<string> _events = new List<string>();

        void Record(string what)
        {
            // The delegates can fire from an async call's continuation on another thread, so
            // additions are serialized under the list's lock.
            lock (_events)
            {
                _events.Add(what);
            }
        }

        /// <summary>
        /// A screen that records when a call blocks and unblocks it.
        /// </summary>
        sealed class ScreenBridge : IUIBridge
        {
            readonly ApiRuleTests _test;

            public ScreenBridge(ApiRuleTests test)
            {
                _test = test;
            }

            public void BlockContent() => _test.Record("block");
            public void UnblockContent() => _test.Record("unblock");
        }

        void RecordCallbacks()
        {
            var api = Api.Instance;
            api.BlockUI = () => Record("block ui");
            api.UnblockUI = () => Record("unblock ui");
            api.ShowError = response => Record("error: " + (response == null ? "null" : response.message));
            api.GotoLogin = () => Record("login");
        }

        [Fact]
        public void FailedCall_ShowsTheServersMessage_WhileTheBridgeIsBlocked()
        {
            using (new Backend())
            {
                RecordCallbacks();

                // A wrong password makes the server reply with an error, so Auth yields null and
                // ShowError gets the server's message between block and unblock.
                var answer = Api.Instance.Auth("student@example.com", "wrong", new ScreenBridge(this)).GetAwaiter().GetResult();

                Assert.Null(answer);
                Assert.Equal(new[] { "block", "error: Invalid email or password.", "unblock" }, _events);
            }
        }

        [Fact]
        public void NoConnection_ShowsErrorWithNull_AndUnblocksTheWholeUi()
        {
            using (RuleSupport.KeepApi())
            {
                // FreePort gives a port nothing listens on, so the request cannot connect, and
                // ShowError receives null because there is no response.
                Api.BaseUrl = "http://localhost:" + RuleSupport.FreePort() + "/api/";
                RecordCallbacks();

                var answer = Api.Instance.SearchPage("blob", 1);

                Assert.Null(answer);
                Assert.Equal(new[] { "block ui", "error: null", "unblock ui" }, _events);
            }
        }

        [Fact]
        public void Unauthorized_GoesToLogin_WithoutAnError()
        {
            using (new Backend())
            {
                RecordCallbacks();
                // The backend does not accept this token, so the client calls GotoLogin instead of
                // ShowError.
                Api.Instance.Token = "not-a-token";

                var answer = Api.Instance.GetIssues(new ScreenBridge(this));

                Assert.Null(answer);
                Assert.Equal(new[] { "block", "login", "unblock" }, _events);
            }
        }
    }
}
