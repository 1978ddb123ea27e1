/*
 * Integration test that registers a temporary "PullTestTestAction" listener before pulling
 * "test.Pull", because Pull passes its response packages to push listeners; it passes on message
 * "test".
 */
using UnityEngine;
using System.Collections.Specialized;
using static IntegrationTest;

[Timeout(50)]
[SucceedWithAssertions]
[DynamicTest("test")]
public class PullTest : MonoBehaviour
{
	void Start ()
	{
		var backend = Root.I.Backend;

		backend.On("PullTestTestAction", pushData => {
			if(pushData["message"].Value == "test")
			{
				IntegrationTest.Pass();
			}
		}, "temporary");

		backend.Pull("test", "Pull", new System.Collections.Specialized.NameValueCollection(){
			{"value", "test"}});
	}
}
