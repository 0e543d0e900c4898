/*
 * Drives two ReliableNetworkLayer instances against each other through in-memory adapters that
 * drop most packets, so that retransmission and delivery can be watched in the log. After a
 * one-second wait, the coroutine links each layer's output to the other layer. It then schedules
 * nine one-byte sends from a to b and subscribes loggers to both layers' receive events.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ReliableNetworkLayerTest : MonoBehaviour {

	public ReliableNetworkLayer a;
	public ReliableNetworkLayer b;

	void Start () {
		StartCoroutine (coTest ());
	}

	private IEnumerator coTest () {
		Log.instance ().write ("lets go");
		yield return new WaitForSeconds (1.0f);

		var oa = new TestOutputAdapter (b, "a", 5);
		a.output = oa;

		var ob = new TestOutputAdapter (a, "b", 5);
		b.output = ob;

		// Each send is timed from now, one second apart. The handlers below are attached in the
		// same frame, before the first send fires, so they see every delivery.
		TaskManager.invokeLater (1.0f, () => {
			a.sendToPeer ("b", new byte[]{1});
		});

		TaskManager.invokeLater (2.0f, () => {
			a.sendToPeer ("b", new byte[]{2});
		});

		TaskManager.invokeLater (3.0f, () => {
			a.sendToPeer ("b", new byte[]{3});
		});

		TaskManager.invokeLater (4.0f, () => {
			a.sendToPeer ("b", new byte[]{4});
		});

		TaskManager.invokeLater (5.0f, () => {
			a.sendToPeer ("b", new byte[]{5});
		});

		TaskManager.invokeLater (6.0f, () => {
			a.sendToPeer ("b", new byte[]{6});
		});

		TaskManager.invokeLater (7.0f, () => {
			a.sendToPeer ("b", new byte[]{7});
		});

		TaskManager.invokeLater (8.0f, () => {
			a.sendToPeer ("b", new byte[]{8});
		});

		TaskManager.invokeLater (9.0f, () => {
			a.sendToPeer ("b", new byte[]{9});
		});

		a.evReceivedBufferFrom += (string id, byte[] buffer) => {
			Debug.LogError ( string.Format ("A received from {1}: {0}", buffer.contentToString (), id));
		};

		b.evReceivedBufferFrom += (string id, byte[] buffer) => {
			Debug.LogError ( string.Format ("B received from {1}: {0}", buffer.contentToString (), id));
		};

		Log.instance ().write ("done");
	}

	public class TestOutputAdapter : ReliableNetworkLayer.OutputAdapter {

		/// <summary>
		/// Every outgoing message is recorded here, including the ones that are then dropped.
		/// </summary>
		public List<string> ids = new List<string>();
		public List<byte[]> buffers = new List<byte[]>();

		public ReliableNetworkLayer dest;
		public string ownId;
		public int packetLoss;

		public TestOutputAdapter (ReliableNetworkLayer dest, string ownId, int packetLoss) {
			this.dest = dest;
			this.ownId = ownId;
			this.packetLoss = packetLoss;
		}

		public override void sendRawMessageToPeers (string id, byte[] buffer) {
			Debug.Log("OUTPUT: " + id + " | " + buffer.contentToString ());

			ids.Add (id);
			buffers.Add (buffer);

			// Random.Range with int arguments excludes the upper bound, so a packetLoss of 5
			// yields 0 to 4. Only about one message in five is delivered, and it arrives one
			// second later.
			if (Random.Range (0, packetLoss) == 0) {
				TaskManager.invokeLater (1.0f, () => {
					dest.MessageReceived (buffer);
				});
			} else {
				Debug.Log("packet loss");
			}
		}

		public override string getOwnId () {
			return ownId;
		}
	}
}
