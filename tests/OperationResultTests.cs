/*
 * Tests how operation results are built and combined: the builder that runs steps and
 * subprocesses, and the factory methods that turn an exception or a version control result into a
 * result. Each test checks the code, the error message and the named outputs that a result
 * carries. Results convert to bool, true for success.
 */
using System;
using System.Linq;
using Carbon.Core;
using Carbon.Core.Pipeline;
using Xunit;

namespace Carbon.Tests
{
    public class OperationResultTests
    {
        [Fact]
        public void StepsRunUntilOneFailsUnlessFailureIsIgnored()
        {
            var builder = new OperationResultBuilder();
            int ran = 0;

            // Step takes either a plain action or a function that returns a result. A plain action
            // counts as a success.
            builder.Step(() => { ran++; });
            Assert.False(builder.AnyFailure);

            // This ArgumentError makes the builder failing. The next plain step is then skipped,
            // so ran stays 1. The ignoreFailure step still runs and adds 10, giving 11.
            builder.Step(() => new OperationResult(OperationResultCode.ArgumentError, "bad"));
            builder.Step(() => { ran++; });
            builder.Step(() => { ran += 10; return OperationResult.SimpleSuccess; }, ignoreFailure: true);

            Assert.Equal(11, ran);
            // The result keeps the failing step's code, and the later success from the ignored
            // step does not clear it.
            Assert.Equal(OperationResultCode.ArgumentError, builder.GetResult().Code);
        }

        [Fact]
        public void FailureInsideSubprocessGivesItsCodeAndMessage()
        {
            var builder = new OperationResultBuilder();
            // Failing inside subprocess "A" gives the result two outputs, "A" and "A (Error
            // Output)", and the result takes the error's code and message.
            builder.BeginSubprocess("A");
            builder.ErrorFail(OperationResultCode.InternalError, "e1");

            OperationResult result = builder.GetResult();

            Assert.False(result);
            Assert.Equal(OperationResultCode.InternalError, result.Code);
            Assert.Equal("e1", result.ErrorMessage);
            Assert.Equal(new[] { "A", "A (Error Output)" }, result.Output.Select(o => o.Name));
        }

        [Fact]
        public void FromExceptionKeepsMessageAndStackTrace()
        {
            Exception caught;
            try
            {
                throw new InvalidOperationException("boom");
            }
            catch (Exception e)
            {
                caught = e;
            }

            OperationResult result = OperationResult.FromException(OperationResultCode.InternalError, caught);

            Assert.Equal(OperationResultCode.InternalError, result.Code);
            Assert.Equal("boom", result.ErrorMessage);
            // The first output's full text is the exception's stack trace. The exception is thrown
            // and caught so that it has a stack trace.
            Assert.Equal(caught.StackTrace, result.Output.First().GetFullOutput().ReadToEnd());
        }

        [Fact]
        public void FromVersionControlResult()
        {
            // A successful version control result stays a success even though it has errors. The
            // errors are joined with no separator into the message, and the output lines become
            // the error messages of one unnamed output.
            OperationResult success = OperationResult.FromVersionControlResult(
                new VersionControlResult { Success = true, Errors = new[] { "w1", "w2" }, Output = new[] { "o1", "o2" } });
            Assert.True(success);
            Assert.Equal("w1w2", success.ErrorMessage);
            Assert.Null(success.Output.Single().Name);
            Assert.Equal(new[] { "o1", "o2" }, success.Output.Single().ErrorMessages);

            OperationResult failure = OperationResult.FromVersionControlResult(
                new VersionControlResult { Success = false, Errors = new[] { "e1", "e2" }, Output = new[] { "o1", "o2" } });
            // On failure the code is VCFailure, the errors are joined into "e1e2", and the output
            // lines are joined with no separator into the first output's text.
            Assert.Equal(OperationResultCode.VCFailure, failure.Code);
            Assert.Equal("e1e2", failure.ErrorMessage);
            Assert.Equal("o1o2", failure.Output.First().GetFullOutput().ReadToEnd());
        }

        [Fact]
        public void MergingAFailedResultKeepsItsMessageAndOutputs()
        {
            OperationResult failure = OperationResult.FromVersionControlResult(
                new VersionControlResult { Success = false, Errors = new[] { "locked ", "by other" }, Output = new[] { "o1" } });
            var builder = new OperationResultBuilder();
            // Merging copies the failure into the builder. The errors "locked " and "by other"
            // join into "locked by other", and the merged output gets a companion named with "
            // (Error Output)" added, as subprocesses do.
            builder.MergeResult(failure);

            OperationResult result = builder.GetResult();

            Assert.Equal(OperationResultCode.VCFailure, result.Code);
            Assert.Equal("locked by other", result.ErrorMessage);
            string name = failure.Output.First().Name;
            Assert.Equal(new[] { name, name + " (Error Output)" }, result.Output.Take(2).Select(o => o.Name));
            // The first output keeps the joined message as its one error message and "o1" as its
            // text.
            Assert.Equal(new[] { "locked by other" }, result.Output.First().ErrorMessages);
            Assert.Equal("o1", result.Output.First().GetFullOutput().ReadToEnd());
        }
    }
}
