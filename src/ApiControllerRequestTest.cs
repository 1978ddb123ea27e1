/*
 * Integration test that calls the "test.SimpleCall" API with value "test" and passes once the
 * response message echoes "test".
 */
using UnityEngine;
using static IntegrationTest;

[DynamicTest("test")]
[SucceedWithAssertions]
[Timeout(10)]
public class ApiControllerRequestTest : MonoBehaviour
{
	void Start ()
	{
		var backend = Root.I.Backend;
		backend.RequestAPI("test", "SimpleCall", new System.Collections.Specialized.NameValueCollection(){
			{"value", "test"}}, repsonse => {
				if(repsonse["message"].Value == "test")
				{
					IntegrationTest.Pass();
				}
			});
	}
}
