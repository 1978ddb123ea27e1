/*
 * Integration test that passes when a pushed "PushbackTestAction" package carries message "test",
 * triggered by a "test.Pushback" call after a user-data pull.
 */
using UnityEngine;
using static IntegrationTest;

[Timeout(50)]
[DynamicTest("test")]
[SucceedWithAssertions]
public class PushbackTest : MonoBehaviour
{
	void Start ()
	{
		var backend = Root.I.Backend;
		backend.Pull("test", "PullUserData");
		backend.On("PushbackTestAction", pushData => {
			if(pushData["message"].Value == "test")
			{
				IntegrationTest.Pass();
			}
		}, "temporary");
		backend.RequestAPI("test", "Pushback", new System.Collections.Specialized.NameValueCollection(){
			{"value", "test"}});
	}
}
