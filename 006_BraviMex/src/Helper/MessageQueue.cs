using CommServices.Services.VCIs;
using System.Collections.Generic;

namespace BraviMex.Helper
{
	class MessageQueue
	{
		//Create an underlying queue
		private readonly Queue<CANMessageEx> _queue = new Queue<CANMessageEx>();
		/// <summary>
		/// The lock is static, so every MessageQueue instance shares it.
		/// </summary>
		private static readonly object _sync = new object();

		/// <summary>
		/// Clears the message queue
		/// </summary>
		public void ClearQueue()
		{
			lock(_sync)
			{
				_queue.Clear();
			}
		}


		/// <summary>
		/// Enqueues a message into the queue
		/// </summary>
		public void Enqueue(CANMessageEx message)
		{
			lock (_sync)
			{
				_queue.Enqueue(message);
			}
		}// Enqueue


		/// <summary>
		/// Gets a message from the queue 
		/// </summary>
		public CANMessageEx Dequeue()
		{
			lock (_sync)
			{
				// Throws InvalidOperationException when the queue is empty, so check Size first.
				return _queue.Dequeue();
			}
		}// Dequeue


		/// <summary>
		/// Returns the size of the underlying queue
		/// </summary>
		public int Size()
		{
			lock (_sync)
			{
				return _queue.Count;
			}
		}// Size

	}// MessageQueue
}
