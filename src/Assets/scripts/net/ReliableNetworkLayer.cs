/*
 * Adds acknowledged, in-order delivery on top of GSP real-time peer messaging. Each outgoing
 * payload gets a per-peer sequence number. It is kept in that peer's unacknowledged list until an
 * ACK_DATA removes it, and a coroutine resends the list once a second. Incoming raw messages that
 * start with the CONTEXT byte are decoded: data carrying the next expected number goes to
 * NetworkManager.ProcessMessage and is acknowledged, older data is acknowledged again, and later
 * data is dropped. Peer state lives in a dictionary keyed by sender id and is created on the first
 * send or receipt.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;

public class ReliableNetworkLayer : MonoBehaviour {

	/// <summary>
	/// MessageReceived only handles messages whose first byte equals this marker, and the single
	/// zero byte that OutputAdapter prepends to every send matches it.
	/// </summary>
	private const byte CONTEXT = 0;

	public class Message {
		public enum Type {
			SEND_DATA,
			ACK_DATA,
			REQUEST_RETRANSMIT,
		}

		public Message.Type type;
		public string senderId;
		public uint sequenceNr;
		public byte[] buffer;

		public Message () {
		}

		public Message (Message.Type type, string senderId, uint sequenceNr, byte[] buffer) {
			this.type = type;
			this.senderId = senderId;
			this.sequenceNr = sequenceNr;
			this.buffer = buffer;
		}

		public override string ToString () {
			return string.Format ("[Message t={0} id={1} seq={2} bufl={3}]", type, senderId, sequenceNr, buffer.Length);
		}

		/// <summary>
		/// The layout is the type as one byte, senderId as a length-prefixed UTF-8 string, the
		/// sequence number as a 4-byte uint, the payload length as a uint, and then the payload;
		/// fromBuffer must read the fields in this same order.
		/// </summary>
		public static byte[] toBuffer (Message m) {
			var encoding = new UTF8Encoding ();
			using (var mem = new MemoryStream ()) {
				using (var writer = new BinaryWriter (mem, encoding)) {
					writer.Write ((byte)m.type);
					writer.Write (m.senderId);
					writer.Write (m.sequenceNr);
					writer.Write ((uint)m.buffer.Length);
					writer.Write (m.buffer);

					return mem.ToArray ();
				}
			}
		}

		/// <summary>
		/// ignoreFirstByte skips the CONTEXT marker that OutputAdapter puts in front of the encoded
		/// message.
		/// </summary>
		public static Message fromBuffer (byte[] buffer, bool ignoreFirstByte) {
			var encoding = new UTF8Encoding ();
			using (var mem = new MemoryStream (buffer)) {
				using (var reader = new BinaryReader (mem, encoding)) {

					if (ignoreFirstByte) {
						reader.ReadByte ();
					}

					var m = new Message ();
					m.type = (Type)reader.ReadByte ();
					m.senderId = reader.ReadString ();
					m.sequenceNr = reader.ReadUInt32 ();
					var length = reader.ReadUInt32 ();
					m.buffer = reader.ReadBytes ((int)length);

					return m;
				}
			}
		}
	}

	public class OutputAdapter {

		/// <summary>
		/// Virtual, so a subclass assigned to output can replace the transport; this version
		/// prefixes one zero byte and sends reliably through GSP to the single peer id.
		/// </summary>
		public virtual void sendRawMessageToPeers (string id, byte[] buffer) {
			Log.instance ().write ("RNETL", string.Format("send message to {0}", id));
			byte[] finalBuffer = new byte[1].Concat (buffer).ToArray ();
			GSP.MultiplayerRT.SendMessageToPeers (finalBuffer, true, id);
		}

		public virtual string getOwnId () {
			return NetworkManager.instance ().getOwnGcId ();
		}
	}

	/// <summary>
	/// nextFreeSequenceNr starts at 1 and lastAckSequenceNr at 0, so the first incoming message
	/// expected from a peer is number 1, which matches what a fresh peer sends first.
	/// </summary>
	public class PeerInfos {
		public string senderId;
		public uint lastAckSequenceNr = 0;
		public uint nextFreeSequenceNr = 1;
		public List<Message> notAckMessages = new List<Message> ();
	}

	private static ReliableNetworkLayer instance;

	public event Action<string, byte[]> evReceivedBufferFrom;
	private Dictionary<string, PeerInfos> peers;

	public OutputAdapter output;

	void Awake () {
		instance = this;
		init ();
	}

	/// <summary>
	/// Unsubscribes the current instance from the GSP receive event and clears the static
	/// reference, so a later Awake subscribes only the new instance.
	/// </summary>
	public static void reset () {
		if (instance != null) {
			GSP.MultiplayerRTEvents.MessageReceived -= instance.MessageReceived;
		}

		instance = null;
	}

	private void init () {
		Log.instance ().write ("RNETL", string.Format ("init"));
		peers = new Dictionary<string, PeerInfos> ();
		gameObject.name = "ReliableNetworkLayer";
		output = new OutputAdapter ();

		GSP.MultiplayerRTEvents.MessageReceived += MessageReceived;
	}

	private void addPeer (string senderId) {
		if (peers.ContainsKey (senderId)) {
			return;
		}
		Log.instance ().writeWarning ("RNETL", string.Format ("add peer {0}", senderId));
		peers.Add (senderId, new PeerInfos () {
			senderId = senderId,
		});
	}

	public void removePeer (string senderId) {
		peers.Remove (senderId);
	}

	/// <summary>
	/// The message is stored as unacknowledged before it is sent, so the periodic retransmit covers
	/// it even if this first send is lost; numbers rise per peer, so a new peer gets 1, then 2.
	/// </summary>
	public void sendToPeer (string id, byte[] buffer) {
		Log.instance ().write ("RNETL", "send to Peer " + id);
		if (!peers.ContainsKey (id)) {
			addPeer (id);
			Log.instance ().writeError ("RNETL", string.Format ("peer {0} not available -> adding", id));
		}

		var pi = peers [id];

		var seqNr = pi.nextFreeSequenceNr;
		pi.nextFreeSequenceNr++;

		var m = new Message (Message.Type.SEND_DATA, output.getOwnId (), seqNr, buffer);
		pi.notAckMessages.Add (m);

		output.sendRawMessageToPeers (id, Message.toBuffer (m));
	}

	/// <summary>
	/// Acknowledgements are cumulative: if 3, 4 and 5 are pending, an ACK for 4 leaves only 5.
	/// </summary>
	private void removeOlderMessagesIncluding (string senderId, uint sequenceNr) {
		Log.instance ().write ("RNETL", string.Format ("removeOlderMessagesIncluding {0} {1}", senderId, sequenceNr));
		if (!peers.ContainsKey (senderId)) {
			return;
		}
		var pi = peers [senderId];
		pi.notAckMessages.RemoveAll (obj =>	{
			return obj.sequenceNr <= sequenceNr;
		});
	}

	/// <summary>
	/// Resends pending messages numbered n or higher in list order, which is the order they were
	/// sent.
	/// </summary>
	private void retransmitNewerMessagesIncluding (string senderId, uint sequenceNr) {
		Log.instance ().write ("RNETL", string.Format ("retransmitNewerMessagesIncluding {0} {1}", senderId, sequenceNr));
		if (!peers.ContainsKey (senderId)) {
			return;
		}
		var pi = peers [senderId];
		var selected = pi.notAckMessages.Where (obj => {
			return obj.sequenceNr >= sequenceNr;
		});
		foreach (var obj in selected) {
			output.sendRawMessageToPeers (pi.senderId, Message.toBuffer (obj));
		}
	}

	private void handleIncommingMessage (Message m) {
		if (!peers.ContainsKey (m.senderId)) {
			addPeer (m.senderId);
			Log.instance ().writeError ("RNETL", "received from unknown peer -> added new peer: " + m);
		}

		switch (m.type) {
		case Message.Type.ACK_DATA:
			removeOlderMessagesIncluding (m.senderId, m.sequenceNr);
			break;
		case Message.Type.REQUEST_RETRANSMIT:
			// Everything below the requested number counts as received; when the number is 0 the
			// uint subtraction wraps to uint.MaxValue and clears every pending message.
			removeOlderMessagesIncluding (m.senderId, m.sequenceNr - 1);
			retransmitNewerMessagesIncluding (m.senderId, m.sequenceNr);
			break;
		case Message.Type.SEND_DATA:
			var pi = peers [m.senderId];
			// Example: with lastAck 2 the expected number is 3; message 3 is processed and
			// acknowledged, 1 or 2 are acknowledged again, and 5 is dropped until the sender's
			// retransmit delivers 3 first.
			var expectedMessageNr = pi.lastAckSequenceNr + 1;
			if(m.sequenceNr == expectedMessageNr) {
				Log.instance().write("RNETL", "correct message received: " + m);
				NetworkManager.instance().ProcessMessage (m.buffer);

				var ack = new Message(Message.Type.ACK_DATA, output.getOwnId (), m.sequenceNr, new byte[0]);
				output.sendRawMessageToPeers(pi.senderId, Message.toBuffer (ack));

				// The counter moves only after processing and the ACK, so a later resend of this
				// number falls into the old-message branch.
				pi.lastAckSequenceNr = expectedMessageNr;
			} else if (m.sequenceNr < expectedMessageNr) {
				Log.instance().write("RNETL", "old message received: " + m);
				var ack = new Message(Message.Type.ACK_DATA, output.getOwnId (), m.sequenceNr, new byte[0]);
				output.sendRawMessageToPeers(pi.senderId, Message.toBuffer (ack));
			} else {
				Log.instance().write("RNETL", "out of order message received -> dropped: " + m + " - expected seq: " + expectedMessageNr);
			}
			break;
		}
	}

	/// <summary>
	/// Returns true when the message belongs to this layer and was consumed, and false when its
	/// marker byte differs.
	/// </summary>
	public bool MessageReceived (byte[] msg) {
		if (msg [0] != CONTEXT) {
			return false;
		}

		var m = Message.fromBuffer (msg, true);
		Log.instance ().write ("RNETL", "received message: " + m);

		handleIncommingMessage (m);

		return true;
	}

	void Start () {
		StartCoroutine (coRestransmit ());
	}

	/// <summary>
	/// Resends every pending message of every peer, whatever its age.
	/// </summary>
	public void retransmit () {
		foreach (var pairs in peers) {
			var pi = pairs.Value;

			foreach (var msg in pi.notAckMessages) {
				Log.instance().write("RNETL", string.Format("restransmit: {0}", msg));
				output.sendRawMessageToPeers (pi.senderId, Message.toBuffer (msg));
			}
		}
	}

	private IEnumerator coRestransmit () {

		// Runs once a second for as long as gameObject is not null, and skips sending while the
		// object is inactive.
		while (gameObject != null) {
			yield return new WaitForSeconds (1.0f);
			if(gameObject.active) {
				retransmit ();
			}
		}
	}
}
