/*
 * Decodes a DNS message as used by mDNS: the constructor reads the header flags and the four
 * section counts, then walks the questions and the answer, authority and additional records in
 * order. Each parse method takes the offset where its entry starts, returns where the next one
 * starts, and adds the decoded entry to que or ans. getLabel reads names and follows compression
 * pointers. When data runs out a parse method returns msg.Length and adds nothing, so the
 * remaining entries are skipped. buildQuery goes the other way for a single question.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;

namespace mdnsSocketServices
{
public class mdnsParser

	{

		public byte[] flags = new byte[2];
		public int questions, answers, authority, additional;
		public int responseFlag = 0;
		public int requestFlag = 0;

		public List<Answer> ans = new List<Answer>();
		public List<Question> que = new List<Question>();


		/// <summary>
		/// A null message or one shorter than the 12-byte header leaves all counts zero and both
		/// lists empty.
		/// </summary>
		public mdnsParser(byte[] dnsMessage)
		{
			
			if (dnsMessage == null || dnsMessage.Length < 12)
			{
				return;
			}

			

			flags[0] = dnsMessage[2];
			flags[1] = dnsMessage[3];
			// After the reversal flags[1] is message byte 2, whose top bit is the query/response
			// bit; exactly one of responseFlag and requestFlag ends up 1.
			Array.Reverse(flags);

			if ((flags[1] & 0b10000000) == 0b10000000)
			{
				responseFlag = 1;
			}
			if ((flags[1] & 0b10000000) == 0b00000000)
			{
				requestFlag = 1;
			}

			//Get number of questions
			byte[] mboxCount = new byte[2];
			mboxCount[0] = dnsMessage[4];
			mboxCount[1] = dnsMessage[5];
			// Counts are big-endian on the wire; reversing puts them in the order BitConverter
			// reads on a little-endian host.
			Array.Reverse(mboxCount);
			questions = BitConverter.ToUInt16(mboxCount, 0);

			//Get number of answers
			mboxCount[0] = dnsMessage[6];
			mboxCount[1] = dnsMessage[7];
			Array.Reverse(mboxCount);
			answers = BitConverter.ToUInt16(mboxCount, 0);

			//Get number of authority records
			mboxCount[0] = dnsMessage[8];
			mboxCount[1] = dnsMessage[9];
			Array.Reverse(mboxCount);
			authority = BitConverter.ToUInt16(mboxCount, 0);

			//Get number of additional records
			mboxCount[0] = dnsMessage[10];
			mboxCount[1] = dnsMessage[11];
			Array.Reverse(mboxCount);
			additional = BitConverter.ToUInt16(mboxCount, 0);

			int offset = 12;//flag= 2 bytes, transaction id= 2bytes, number of questions (2bytes), answers, authority, additional record (2+2+2)+ 2=12

			for (int i = 0; i < questions; i++)
			{
				offset = parseQuery(dnsMessage, offset);

			}
			for (int i = 0; i < answers; i++)
			{
				offset = parseAnswer(dnsMessage, offset);

			}
			for (int i = 0; i < authority; i++)
			{
				offset = parseAnswer(dnsMessage, offset);

			}
			for (int i = 0; i < additional; i++)
			{
				offset = parseAnswer(dnsMessage, offset);

			}
		}

		/// <summary>
		/// Builds a query with one question for host, a zero flags word and the class field set to
		/// 1. Each dot-separated label gets a one-byte length prefix; for "a.local" the name with
		/// its terminator fills bytes 12–20, type and class follow at 21–24, and the returned
		/// packet is 25 bytes. Only the low byte of type is written.
		/// </summary>
		public byte[] buildQuery(string host, int type)
		{
			byte[] DnsMessage = new byte[376];
			string[] parts = host.Split('.');
			
			DnsMessage[0] = 0xA3;
			DnsMessage[1] = 0xE4;

			DnsMessage[2] = 0x00;
			DnsMessage[3] = 0x00;
			DnsMessage[4] = 0x00;
			DnsMessage[5] = 0x01;
			DnsMessage[6] = 0x00;
			DnsMessage[7] = 0x00;
			DnsMessage[8] = 0x00;
			DnsMessage[9] = 0x00;

			DnsMessage[10] = 0x00;
			DnsMessage[11] = 0x00;
			int offset = 12;

			foreach (string s in parts)
			{
				DnsMessage[offset] = Convert.ToByte(s.Length);
				byte[] charArray = Encoding.ASCII.GetBytes(s);
				for (int j = 0; j < charArray.Length; j++)
				{
					DnsMessage[offset + j + 1] = charArray[j];
				}
				offset = offset + s.Length + 1;
			}
			// Skips one byte, left zero by the new array, as the name's terminating empty label.
			offset++;
			DnsMessage[offset] = 0x00;
			DnsMessage[offset + 1] = (byte)type;
			DnsMessage[offset + 2] = 0x00;
			DnsMessage[offset + 3] = 0x01;
			offset = offset + 4;

			byte[] packet = new byte[offset];
			Array.Copy(DnsMessage, 0, packet, 0, offset);
			return packet;
		}


		/// <summary>
		/// Reads the question name, then its big-endian type and class.
		/// </summary>
		public int parseQuery(byte[] msg, int offset)
		{
			Question q = new Question();

			byte[] mboxType = new byte[2];
			byte[] mboxClass = new byte[2];

			string data = "";
			offset = getLabel(msg, offset, ref data);
			q.name = data;
			if (offset + 4 > msg.Length)
			{
				return msg.Length;
			}

			mboxType[0] = msg[offset];
			mboxType[1] = msg[offset + 1];
			offset++;
			offset++;
			Array.Reverse(mboxType);
			q.Type = BitConverter.ToUInt16(mboxType, 0);

		

			mboxClass[0] = msg[offset];
			mboxClass[1] = msg[offset + 1];
			offset++;
			offset++;
			Array.Reverse(mboxClass);
			q.pclass = BitConverter.ToUInt16(mboxClass, 0);

			
            que.Add(q);
			return offset;
		}

		/// <summary>
		/// Reads name, type, class, TTL and data length, then decodes the data for types matched by
		/// the name of their pTYPE value: A as a dotted quad, AAAA through IPAddress, PTR as a
		/// name, SRV as the target name after the 6 bytes that precede it. The return skips the
		/// whole data block whatever its type.
		/// </summary>
		public int parseAnswer(byte[] msg, int offset)
		{
			Answer a = new Answer();
			a.data = "";
			byte[] mboxType = new byte[2];
			byte[] mboxClass = new byte[2];
			byte[] mboxExpiryTimeStamp = new byte[4];
			byte[] mboxDataLen = new byte[2];

			string data = "";
			offset = getLabel(msg, offset, ref data);
			a.name = data;
			if (offset + 10 > msg.Length)
			{
				return msg.Length;
			}

			mboxType[0] = msg[offset];
			mboxType[1] = msg[offset + 1];

			offset++;
			offset++;
			Array.Reverse(mboxType);
			a.Type = BitConverter.ToUInt16(mboxType, 0);

			pTYPE pt = (pTYPE)a.Type;
			
			mboxClass[0] = msg[offset];
			mboxClass[1] = msg[offset + 1];
			offset++;
			offset++;
			Array.Reverse(mboxClass);
			a.pclass = BitConverter.ToUInt16(mboxClass, 0);

			
			mboxExpiryTimeStamp[0] = msg[offset];
			mboxExpiryTimeStamp[1] = msg[offset + 1];
			mboxExpiryTimeStamp[2] = msg[offset + 2];
			mboxExpiryTimeStamp[3] = msg[offset + 3];
			offset++;
			offset++;
			offset++;
			offset++;

			Array.Reverse(mboxExpiryTimeStamp);
			a.ttl = BitConverter.ToUInt16(mboxExpiryTimeStamp, 0);

			
			
			mboxDataLen[0] = msg[offset];
			mboxDataLen[1] = msg[offset + 1];
			offset++;
			offset++;
			Array.Reverse(mboxDataLen);
			a.length = BitConverter.ToUInt16(mboxDataLen, 0);
			if (offset + a.length > msg.Length)
			{
				return msg.Length;
			}

			if (pt.ToString() == "AAAA") {
				a.data = new System.Net.IPAddress(msg.Skip(offset).Take(16).ToArray()).ToString();
			}
			if (pt.ToString() == "A")
			{
				a.data = "" + msg[offset] + "." + msg[offset + 1] + "." + msg[offset + 2] + "." + msg[offset + 3];

			}
			if (pt.ToString() == "PTR")
			{

				getLabel(msg, offset, ref a.data);

			}

			if (pt.ToString() == "SRV")
			{
				getLabel(msg, offset + 6, ref a.data);
			}
			// These cases move one byte into the data and shorten the length by one, so offset
			// plus length, and the returned offset, stay the same.
			if (pt.ToString() == "TXT")
			{
				a.length = a.length - 1;
				offset++;
			}
			if (pt.ToString() == "OPT")
			{
				a.length = a.length - 1;
				offset++;
			}
			if (pt.ToString() == "NSEC")
			{
				a.length = a.length - 1;
				offset++;
			}

			ans.Add(a);
			return offset+ a.length;
		}

		/// <summary>
		/// Appends the name at offset to data, joining labels with dots. After the first
		/// compression pointer (top two bits set, e.g. C0 0C points to offset 12) reading jumps to
		/// the target, but the returned offset is the byte after that pointer, where the record
		/// continues; with no pointer it is the byte after the zero terminator. Label bytes past
		/// the end of msg are skipped.
		/// </summary>
		public int getLabel(byte[] msg, int offset, ref string data)
		{
			int length;
			int returnOffset = -1;
			int nameStart = offset;
			do
			{
				if (offset >= msg.Length)
				{
					break;
				}
				length = msg[offset];
				offset++;

				if ((length & 0b11000000) == 192)
				{
					if (offset >= msg.Length)
					{
						break;
					}
					int p = (length & 0b00111111) << 8 | msg[offset];
					offset++;
					if (returnOffset < 0)
					{
						returnOffset = offset;
					}
					// a compression pointer must refer to a name that starts earlier in the message
					if (p >= nameStart)
					{
						break;
					}
					nameStart = p;
					offset = p;
					continue;
				}
				if (length > 0)
				{
					string s = "";

					for (int j = 0; j < length; j++)
					{
						if (offset + j < msg.Length)
						{
							s = s + (char)msg[offset + j];
						}
					}
					if (data.Length > 0) //to add .
					{
						data = data + "." + s;
					}
					else
					{
						data = data + s;
					}

					offset = offset + length;
				}
			}
			while (length != 0);
			return returnOffset >= 0 ? returnOffset : offset;
		}
	}

	/// <summary>
	/// data stays empty unless parseAnswer decoded the record's type.
	/// </summary>
	public class Answer
	{
		public string name;
		public int Type;
		public int pclass;
		public int ttl;
		public int length;
		public string data;

	}

	/// <summary>
	/// parseQuery fills only name, Type and pclass.
	/// </summary>
	public class Question
	{
		public string name;
		public int Type;
		public int pclass;
		public int ttl;
		public int length;
		public string data;

	}




}
