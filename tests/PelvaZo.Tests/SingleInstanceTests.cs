/*
 * Checks that a second SingleInstanceService, started while the first is listening, hands its
 * command line to the first. The first must deliver it through ArgumentsReceived only after
 * NotifyInitializationCompleted.
 */
using PelvaZo.Services;
using Xunit;

namespace PelvaZo.Tests
{
    public class SingleInstanceTests
    {
        [Fact]
        public async Task SecondInstanceHandsItsCommandLineToTheFirstOnceItIsReady()
        {
            using var first = new SingleInstanceService();
            // Continuations run asynchronously, so the awaiting test does not resume inside the
            // event handler.
            var received = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            first.ArgumentsReceived += commandLine => received.TrySetResult(commandLine);
            Assert.True(first.CreateServerOrStartListen());

            using (var second = new SingleInstanceService())
            {
                Assert.False(second.CreateServerOrStartListen());
            }

            await Task.Delay(200);
            Assert.False(received.Task.IsCompleted);

            first.NotifyInitializationCompleted();
            var commandLine = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
            // Both instances run in this process, so the forwarded line is this process's own
            // command line.
            Assert.Equal(Environment.CommandLine, commandLine);
        }
    }
}
