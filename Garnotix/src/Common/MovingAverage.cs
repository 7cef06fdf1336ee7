using System;
using System.Collections.Generic;

namespace Garnotix.Common
{
    //! Class for calculating the moving average of a measurement with given averages.
    //! Usage Example:
    //! MovingAverage averageClass = new MovingAverage(3);
    //! averageClass.Add(3.3);
    //! averageClass.Add(5.1);
    //! averageClass.Add(4.2);
    //! averageClass.Add(8.1);
    //! averageClass.Value == ((5.1 + 4.2 + 8.1) / 3); // true
	public class MovingAverage
	{
		private readonly Int32 m_averages;
		private Queue<Double> m_queue;
		private Double m_sum = 0.0;

        //! Constructor with the amount of averages.
		public MovingAverage(Int32 averages)
		{
			m_averages = averages;
			// This is only an initial capacity; the queue briefly holds averages + 1 values before
			// Add removes one.
			m_queue = new Queue<Double>(m_averages);	// init queue with constant queue size
		}

        //! The current value which is calculated.
		public Double Value
		{
			get
			{
				if(m_queue.Count == 0)
					return(0.0);

				// Until the window is full, this averages only the values added so far.
				return (m_sum / m_queue.Count);
			}
		}

        //! Adds a value to the average.
		public void Add(Double value)
		{
			m_sum += value;
			m_queue.Enqueue(value);

			// The oldest value leaves once the count exceeds m_averages; with averages = 0, every
			// value leaves at once and Value stays 0.
			if(m_queue.Count > m_averages)
				m_sum -= m_queue.Dequeue();
		}
	}
}
