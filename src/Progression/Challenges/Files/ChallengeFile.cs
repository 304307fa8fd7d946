/*
 * Binary save body for one challenge: its completion count as a single 32-bit integer. Reading
 * assigns through the CompletionCount setter, so the non-repeatable clamp applies and OnCompleted
 * fires when the value changes.
 */
using System.IO;
using AlvoLor.IO.Formats.NP;

namespace Derby.Progression.Challenges.Files
{
	public class ChallengeFile<T> : NpInternalFile where T : Challenge
	{
		public T Challenge { get; private set; }

		public ChallengeFile(T challenge, string name) : base(name)
		{
			Challenge = challenge;
		}


		protected override void WriteInternal(BinaryWriter writer)
		{
			writer.Write(Challenge.CompletionCount);
		}

		protected override void ReadInternal(BinaryReader reader)
		{
			Challenge.CompletionCount = reader.ReadInt32();
		}
	}
}
