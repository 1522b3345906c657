/*
 * Holds one message's id, numeric type, subject, points and JSON payload, all fixed at
 * construction; the four-argument constructor sets points to 0. GetValue indexes the payload by
 * name, and GetType returns the stored type number, hiding object.GetType when called through this
 * class.
 */
using UnityEngine;
using Muneris;
using LitJson;

namespace Muneris
{
	public class MunerisMessage : Message 
	{
		private string subject;
		private string id;
		private int messageType;
		private JsonData data;
		private int points;
		
		
		public MunerisMessage (string id,int type, JsonData data, string subject,int points)
		{
			this.messageType = type;
			this.id = id;
			this.subject = subject;
			this.data = data;
			this.points = points;
		}
		
		public MunerisMessage (string id,int type, JsonData data, string subject)
		{
			this.messageType = type;
			this.id = id;
			this.subject = subject;
			this.data = data;
			this.points = 0;
		}
		
		public int GetPoints(){
			return points;
		}
		
		public string GetID()
		{
			return id;
		}
		
		public string GetSubject()
		{
			return subject;
		}
		
		public System.Object GetValue(string name)
		{
			return data[name];
		}
		
		public int GetType()
		{
			return messageType;
		}
	}
}
