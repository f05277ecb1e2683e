using System;
using Xunit;

namespace Game.Tests
{
	// A support power's refund.
	public partial class StartTests
	{
		// A decoy waiting in the queue cancelled: it gives back less than it cost, in the resource it
		// was bought with, on the client and the server alike.
		[Fact]
		public void TheRefundIsAShareOfThePricePaid()
		{
			long[] paid = SupportQueueOfTwo();
			long[] held = ClientResources();
			Play("click Slot 2/Waiting/Button Cancel", "wait 1", "click AlertItem(Clone)/2Buttons/Button02", "wait 1");
			long[] left = ClientResources();
			for (int i = 0; i < paid.Length; ++i)
			{
				Assert.InRange(left[i] - held[i], 0, Math.Max(0, paid[i] - 1));
			}
			Assert.True(left[1] > held[1]);
			Assert.Equal(left, StoredResources(Stored("player")));
			Play("click SupportPowers(Clone)/Button Close", "wait 1");
		}
	}
}
