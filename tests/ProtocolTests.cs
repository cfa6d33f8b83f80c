/*
 * Checks that a PelmevoProtocol that was never initialised exchanges nothing: a write gives false,
 * a read throws TimeoutException and ReadAll gives an empty result. Also checks that WithTimeout
 * throws TimeoutException when a task outlasts the limit, and returns the task's result otherwise.
 */
using System;
using System.Threading.Tasks;
using WPF_fjernkontrol.Code;
using Xunit;

namespace WPF_fjernkontrol.Tests
{
    public class ProtocolTests
    {
        [Fact]
        public async Task WithoutAnOpenPortNothingIsExchanged()
        {
            var protocol = new PelmevoProtocol();
            Assert.False(await protocol.WriteRegister(1, 2, 3));
            await Assert.ThrowsAsync<TimeoutException>(() => protocol.ReadRegister(1, 2));
            Assert.Empty(await protocol.ReadAll(1));
        }

        [Fact]
        public async Task WithTimeoutGivesTheResultOnlyInTime()
        {
            var slow = Task.Delay(TimeSpan.FromSeconds(5)).ContinueWith(_ => 1);
            // A task of five seconds against a limit of 50 ms must time out.
            await Assert.ThrowsAsync<TimeoutException>(() => slow.WithTimeout(TimeSpan.FromMilliseconds(50)));
            var fast = Task.Delay(10).ContinueWith(_ => 2);
            Assert.Equal(2, await fast.WithTimeout(TimeSpan.FromSeconds(5)));
        }
    }
}
