using Carbon.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Carbon.Core.Pipeline
{
    /// <summary>
    /// A utility to collect the results of a series of steps, grouped into named subprocesses, into a
    /// single <see cref="OperationResult"/>.
    /// 
    /// Example:
    /// <code>
    ///     OperationResultBuilder builder = new OperationResultBuilder();
    ///     builder.BeginSubprocess("A");
    ///     builder.Step(() => { /* ... */ });
    ///     builder.Step(() => { /* ... */ });
    ///     builder.BeginSubprocess("B");
    ///     builder.Step(() => { /* ... */ });
    ///     
    ///     // Creates a result with two subprocess outputs.
    ///     OperationResult result = builder.GetResult();
    /// </code>
    /// </summary>
    public class OperationResultBuilder
    {
        /// <summary>
        /// A shared counter across all builders, so anonymous names stay unique within the process.
        /// It is not thread-safe.
        /// </summary>
        private static int sAnonymousSubprocessId = 1;
        private OperationResult mResult = new OperationResult() { Code = OperationResultCode.Success };
		private List<SubprocessOutput> mOutput = new List<SubprocessOutput>();
		private string mCurrentSubprocessName = null;
        private List<string> mCurrentErrors;
        private Func<TextReader> mCurrentOutputFactory;

        public OperationResultCode Code
        {
            get { return mResult.Code; }
            set
            {
                mResult.Code = value;
            }
        }

        public string ErrorMessage
        {
            get { return mResult.ErrorMessage; }
            set { mResult.ErrorMessage = value; }
        }

        public bool AnyFailure
        {
            get { return mResult.Code != OperationResultCode.Success; }
        }

        private static string MakeAnonymousSubprocessName()
        {
            // Zero is skipped when the counter wraps, so an id is never 0.
            if (++sAnonymousSubprocessId == 0)
            {
                ++sAnonymousSubprocessId;
            }

            return string.Format("Subprocess {0}", sAnonymousSubprocessId);
        }

        public void BeginSubprocess()
        {
            this.BeginSubprocess(MakeAnonymousSubprocessName());
        }

        /// <summary>
        /// Starting a new subprocess closes the current one first, so errors are never shared
        /// between subprocesses.
        /// </summary>
        public void BeginSubprocess(string name)
        {
            if (mCurrentSubprocessName != null)
            {
                this.EndSubprocess();
            }

            mCurrentSubprocessName = name;
            mCurrentErrors = new List<string>();
            mCurrentOutputFactory = null;
        }

        private void EndSubprocess()
        {
            if (mCurrentSubprocessName != null)
            {
                SubprocessOutput outputObject = new SubprocessOutput(
                    mCurrentSubprocessName,
                    mCurrentErrors,
                    mCurrentOutputFactory);

                mOutput.Add(outputObject);
            }

            mCurrentSubprocessName = null;
            mCurrentErrors = null;
        }

        /// <summary>
        /// Each nested subprocess output of result is replayed under its own name. The current
        /// subprocess state is saved before each one and restored after it.
        /// </summary>
        public void MergeResult(OperationResult result, bool ignoreFailure = false)
        {
            // Parent subprocess
            this.BeginSubprocess();
            if (result.Output == null)
            {
                // A result with no output is recorded as a single step in a new anonymous
                // subprocess.
                Step(() => result, ignoreFailure);
            }
            else
            {
                foreach (var output in result.Output)
                {
                    // Each sub process within the merged-with output
                    String currentSubprocessName = mCurrentSubprocessName;
                    List<String> currentErrors = mCurrentErrors;
                    Func<TextReader> currentOutputFactory = mCurrentOutputFactory;

                    mCurrentSubprocessName = output.Name;
                    mCurrentErrors = new List<string>(output.ErrorMessages);
                    mCurrentOutputFactory = output.GetFullOutput;
                    // As we exit every nested channel, we need to restore the previous subprocess that we were in
                    if (ignoreFailure || !this.AnyFailure)
                    {
                        Step(() => result, ignoreFailure: true);
                    }

                    this.EndSubprocess();
                    mCurrentSubprocessName = currentSubprocessName;
                    mCurrentErrors = currentErrors;
                    mCurrentOutputFactory = currentOutputFactory;
                }
            }
            this.EndSubprocess();
        }

        /// <summary>
        /// Once a failure is recorded, later steps are skipped unless ignoreFailure is set. The
        /// last failing step's code and any non-empty message replace the earlier ones.
        /// </summary>
        public void Step(
            Func<OperationResult> operation,
            bool ignoreFailure = false)
        {
            if (!ignoreFailure && mResult.Code != OperationResultCode.Success)
            {
                return;
            }

            OperationResult result = operation();

            if (result.Code != OperationResultCode.Success)
            {
                mResult.Code = result.Code;

                if (!string.IsNullOrEmpty(result.ErrorMessage))
                {
                    mResult.ErrorMessage = result.ErrorMessage;
                }
            }

            // A step result that carries output is merged in as nested subprocesses.
            if (result.Output != null && !ignoreFailure)
            {
                this.MergeResult(result, ignoreFailure: false);
            }
        }

        public void Step(Action operation)
        {
            this.Step(
                () =>
                {
                    operation();
                    // An Action that returns normally counts as success. Exceptions are not caught
                    // here.
                    return new OperationResult();
                },
                false);
        }
        
        public void ErrorFail(
            OperationResultCode code,
            string error = null)
        {
            // This condition handles cases when we error twice in a subprocess, in which case we want to start a new process.
            if (code != OperationResultCode.Success && mResult.Code != OperationResultCode.Success &&
                mCurrentSubprocessName != null)
            {
                this.EndSubprocess();
                this.BeginSubprocess();
            }
            mResult.Code = code;

            if (error != null)
            {
                mResult.ErrorMessage = error;
                this.AddErrorOutput(error);
            }
        }

        public void AddOutputFactory(Func<TextReader> outputFactory)
		{
            mCurrentOutputFactory = outputFactory;
        }

        public void AddErrorOutput(string error)
        {
            mCurrentErrors?.Add(error);
        }

		/// <summary>
		/// Can be called only once: the output list is handed to the result and cleared, so a later
		/// call fails.
		/// </summary>
		public OperationResult GetResult()
		{
			// This condition handles cases when we error twice in a subprocess, in which case we want to start a new process
            if (mResult.Code != OperationResultCode.Success && mCurrentSubprocessName != null)
            {
                this.EndSubprocess();

				// Duplicate the last output. This is a temporary hack. Basically it assumes your final character
				// has some sort of output, but not necesarily error outputs. This change would be reverted if we
				// solve the mResult.Code error above.
				if (mOutput.Count > 0)
				{
					SubprocessOutput outputObject = new SubprocessOutput(
						$"{mOutput.Last().Name} (Error Output)",
						new List<string>(),
						mOutput.Last().GetFullOutput);

					mOutput.Add(outputObject);
				}
            }
            else
            {
                this.EndSubprocess();
            }
			
			mResult.Output = mOutput;
			// This reduces the chances of something external breaking the builder by affecting its output
			mOutput = null;

			// Ensure all errors are added to the results
			string failureMessage = mResult.ErrorMessage;
			mResult.ErrorMessage = "";
			// ErrorMessage becomes the errors of every subprocess joined with no separator. A
			// failure whose subprocesses hold no error keeps the message its failing step gave.
			foreach (SubprocessOutput output in mResult.Output)
			{
				foreach(string error in output.ErrorMessages)
				{
					mResult.ErrorMessage += error;
				}
			}

			if (mResult.Code != OperationResultCode.Success && mResult.ErrorMessage.Length == 0)
			{
				mResult.ErrorMessage = failureMessage ?? "";
			}
			
			return mResult;
		}
    }

    public class SubprocessOutput
    {
        private Func<TextReader> mFullOutputFactory;

        public string Name { get; private set; }
        public IEnumerable<String> ErrorMessages { get; private set; }

        public SubprocessOutput(string name, IEnumerable<String> errorMessages, Func<TextReader> fullOutputFactory)
        {
            this.Name = name;
            this.ErrorMessages = errorMessages;
            mFullOutputFactory = fullOutputFactory;
        }

		/// <summary>
		/// A subprocess with no output factory returns an empty reader rather than null.
		/// </summary>
		public TextReader GetFullOutput()
		{
            if (mFullOutputFactory == null)
            {
                return new StringReader(string.Empty);
            }

            return mFullOutputFactory();
        }
    }

    /// <summary>
    /// A represantation of a series of pipeline steps used to output information from the
    /// build pipeline.
    /// </summary>
    public class OperationResult
	{
		/// <summary>
		/// Shared instance; a new result's code is Success, which the successful returns in this
		/// code rely on.
		/// </summary>
		public static readonly OperationResult SimpleSuccess = new OperationResult();

		public OperationResultCode Code { get; internal set; } = OperationResultCode.Success;
		public bool Success { get { return Code == OperationResultCode.Success; } }
		public string ErrorMessage { get; internal set; }
		public IEnumerable<SubprocessOutput> Output { get; internal set; }

		public OperationResult()
		{
		}

		public OperationResult(OperationResultCode code, string errorMessage)
		{
			this.Code = code;
			this.ErrorMessage = errorMessage;
		}

		/// <summary>
		/// Lets a result be tested directly in conditions, such as "if (result)".
		/// </summary>
		public static implicit operator bool(OperationResult result)
		{
			return result.Success;
		}

		public static OperationResult FromException(OperationResultCode code, Exception e)
		{
            var builder = new OperationResultBuilder();
            builder.BeginSubprocess();
            string outputMessage = e.StackTrace;
            builder.AddOutputFactory(() => new StringReader(outputMessage));
            builder.ErrorFail(code, e.Message);
			return builder.GetResult();
		}

		/// <summary>
		/// A successful result still carries the version-control errors joined together, plus the
		/// output lines as one unnamed subprocess.
		/// </summary>
		public static OperationResult FromVersionControlResult(VersionControlResult vcResult)
		{
			OperationResultCode result = vcResult.Success ? OperationResultCode.Success : OperationResultCode.VCFailure;

            if (result == OperationResultCode.Success)
            {
                return new OperationResult
                {
                    Code = result,
                    ErrorMessage = string.Concat(vcResult.Errors),
                    Output = new[] { new SubprocessOutput(null, vcResult.Output, null) },
                };
            }
            else
            {
                var builder = new OperationResultBuilder();
                builder.BeginSubprocess();
                builder.AddOutputFactory(() => new StringReader(string.Concat(vcResult.Output)));
                builder.ErrorFail(result, string.Concat(vcResult.Errors));
                return builder.GetResult();
            }
		}
	}
}
