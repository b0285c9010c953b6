/*
 * Decides whether an incoming trace differs from the one the client already holds, comparing
 * samples one by one against a tolerance.
 */
using etray_core;
using System;
using static etray_core.Util;
///<summary>Namensraum core!!!!</summary>
namespace etray_core
{
	public class TraceDataDiscriminator : ITraceDataDiscriminator
	{
		protected const int MAX_SAMPLE_VALUE_DIFFERENCE_THRESHOLD = 5;
		
		public bool areTracesDifferentEnough(TraceData clientTraceData, TraceData incomingTraceData)
		{
			// A missing client trace or a different length counts as different without comparing
			// samples.
			if(clientTraceData == null)
				return true; // Then obviously new trace !different
				
			if( clientTraceData.Count != incomingTraceData.Count)
				return true; //obviously different
				
			for(int i=0; i < clientTraceData.Count; i++)
			{
				Int16 previousSample = Convert.ToInt16( clientTraceData.TraceBuffer[i] );
				Int16 currentSample = Convert.ToInt16( incomingTraceData.TraceBuffer[i] );
				
				int difference = Math.Abs(previousSample - currentSample);
				
				// With a tolerance of 5, samples 130 and 136 differ, while 130 and 135 do not.
				if(difference > MAX_SAMPLE_VALUE_DIFFERENCE_THRESHOLD)
				{
					return true; // traces are considered different.
				}
			}
			
			return false; //traces are not different enough.
		}
	}	
}
