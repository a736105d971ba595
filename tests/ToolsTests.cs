/*
 * Tests for the command line option parser and for the ring buffer of the tool library. GetOpt
 * keeps its place in the argument array and the value it last found (Text) between calls, so each
 * GetOpt test reads its array until -1, which also makes the next call start again at the first
 * word. The RingBuf tests write through NextWritable and Put and read with Get, some on another
 * task, to check the order of reading and the blocking of writers and readers.
 */
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using CyleNor.Core.Tools;
using CyleNor.Core.Tools.libc;
using Xunit;

namespace CyleNor.Tests
{
    public class GetOptTests
    {
        [Fact]
        public void ReadsOptionsWithTheirValueInTheNextOrTheSameWordAndGroupedLetters()
        {
            // the project updater's command line
            string[] args = { "-s", "/tmp/settings", "-u" };
            // 's' takes a value (the colon after it in "us:"), here from the next word; 'u' takes
            // none, so Text is null after it.
            Assert.Equal('s', GetOpt.GetOptions(args, "us:"));
            Assert.Equal("/tmp/settings", GetOpt.Text);
            Assert.Equal('u', GetOpt.GetOptions(args, "us:"));
            Assert.Null(GetOpt.Text);
            Assert.Equal(-1, GetOpt.GetOptions(args, "us:"));

            // "-sn" gives 's' then 'n' from one word; "-p5000" gives 'p' with its value from the
            // same word.
            args = new[] { "-sn", "-p5000", "-m", "room2" };
            Assert.Equal('s', GetOpt.GetOptions(args, "snp:e:m:"));
            Assert.Equal('n', GetOpt.GetOptions(args, "snp:e:m:"));
            Assert.Equal('p', GetOpt.GetOptions(args, "snp:e:m:"));
            Assert.Equal("5000", GetOpt.Text);
            Assert.Equal('m', GetOpt.GetOptions(args, "snp:e:m:"));
            Assert.Equal("room2", GetOpt.Text);
            Assert.Equal(-1, GetOpt.GetOptions(args, "snp:e:m:"));
        }

        [Fact]
        public void GivesQuestionMarkForAnUnknownLetterOrAMissingValueAndGoesOn()
        {
            string[] args = { "-x", "-u", "-s" };
            Assert.Equal('?', GetOpt.GetOptions(args, "us:"));
            Assert.Equal('u', GetOpt.GetOptions(args, "us:"));
            // "-s" is the last word, so its value is missing and the parser answers '?'.
            Assert.Equal('?', GetOpt.GetOptions(args, "us:"));
            Assert.Equal(-1, GetOpt.GetOptions(args, "us:"));
        }

        [Fact]
        public void StopsAtTheFirstWordThatIsNoOptionAndStartsAgainAfterTheEnd()
        {
            string[] args = { "-u", "file", "-s", "x" };
            Assert.Equal('u', GetOpt.GetOptions(args, "us:"));
            // "file" is no option, so parsing stops there and "-s x" is never read; the next call
            // starts over and gives 'u' again.
            Assert.Equal(-1, GetOpt.GetOptions(args, "us:"));
            Assert.Equal('u', GetOpt.GetOptions(args, "us:"));
            Assert.Equal(-1, GetOpt.GetOptions(args, "us:"));
            Assert.Equal(-1, GetOpt.GetOptions(new string[0], "us:"));
        }
    }

    public class RingBufTests
    {
        /// <summary>
        /// A write first takes a slot with NextWritable, which may wait, and then fills it with
        /// Put.
        /// </summary>
        private static void Write(RingBuf<int> p_Ring, int p_Value)
        {
            p_Ring.NextWritable();
            p_Ring.Put(p_Value);
        }

        [Fact]
        public void ReadsOldestFirstAndTheNewestAgainWhenAllAreRead()
        {
            RingBuf<int> ring = new RingBuf<int>(3, 1);
            Write(ring, 1);
            Write(ring, 2);
            Write(ring, 3);
            Assert.Equal(1, ring.Get());
            Assert.Equal(2, ring.Get());
            Assert.Equal(3, ring.Get());
            // All three are read, so Get gives the newest value, 3, once more.
            Assert.Equal(3, ring.Get());
            Write(ring, 4);
            Assert.Equal(4, ring.Get());
        }

        [Fact]
        public void WriterWaitsTheTimeoutOnAFullRingThenTheOldestIsLost()
        {
            RingBuf<int> ring = new RingBuf<int>(2, 200);
            Write(ring, 1);
            Write(ring, 2);
            Stopwatch watch = Stopwatch.StartNew();
            // Both slots are unread, so NextWritable waits for the timeout of about 200 ms and
            // then takes the oldest slot: value 1 is lost.
            ring.NextWritable();
            Assert.True(watch.ElapsedMilliseconds >= 150, "waited " + watch.ElapsedMilliseconds + " ms");
            ring.Put(3);
            Assert.Equal(2, ring.Get());
            Assert.Equal(3, ring.Get());
        }

        [Fact]
        public async Task AReaderFreesTheWaitingWriterBeforeTheTimeout()
        {
            RingBuf<int> ring = new RingBuf<int>(2, 10000);
            Write(ring, 1);
            Write(ring, 2);
            // The reader frees a slot after about 100 ms, long before the 10 s timeout, so the
            // writer loses nothing.
            Task<int> reader = Task.Run(() => { Thread.Sleep(100); return ring.Get(); });
            Stopwatch watch = Stopwatch.StartNew();
            ring.NextWritable();
            Assert.True(watch.ElapsedMilliseconds < 5000);
            ring.Put(3);
            Assert.Equal(1, await reader);
            Assert.Equal(2, ring.Get());
            Assert.Equal(3, ring.Get());
        }

        [Fact]
        public async Task ReaderWaitsForTheFirstBuffer()
        {
            RingBuf<int> ring = new RingBuf<int>(2, 1);
            Task<int> reader = Task.Run(() => ring.Get());
            await Task.Delay(100);
            Assert.False(reader.IsCompleted);
            Write(ring, 7);
            // Get blocks on an empty ring; the 5 s delay only bounds the wait if it never returns.
            Assert.Same(reader, await Task.WhenAny(reader, Task.Delay(5000)));
            Assert.Equal(7, await reader);
        }
    }
}
