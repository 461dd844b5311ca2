/*
 * Trains a Bayesian filter from folders of .eml files under a per-test temporary root and checks
 * what the trained statistics give back: token probabilities, the dump, message scores, the way
 * probabilities are combined, which tokens get selected, and a later spam-only update. Learn
 * writes the statistics file that each new BayesianFilter reads. Score writes one message and
 * rates it with SpamChecker. Dispose removes the root afterwards.
 */
using System;
using System.IO;
using EvbeDex.ZallaLio.MailStore.Bayesian_Filtering;
using Xunit;

namespace Tests.Spam
{
	public class BayesianTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own root and no files
		/// are shared between tests.
		/// </summary>
		private string root = Path.Combine(Path.GetTempPath(), "spam-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			// Only the helpers create the root, so a test that never wrote a file leaves nothing
			// to delete.
			if (Directory.Exists(this.root))
				Directory.Delete(this.root, true);
		}

		/// <summary>Writes five messages with the given words into a new folder under the test's root.</summary>
		private string Folder(string name, string words)
		{
			string folder = Path.Combine(this.root, name);
			Directory.CreateDirectory(folder);
			for (int i = 1; i <= 5; i++)
				File.WriteAllText(Path.Combine(folder, "m" + i + ".eml"), "Subject: note\r\n\r\n" + words + "\r\n");
			return folder;
		}

		/// <summary>
		/// Trains on five spam and five ham messages and returns the path of the statistics file,
		/// for BayesianFilter to load.
		/// </summary>
		private string Learn()
		{
			string stat = Path.Combine(this.root, "bayes.dat");
			new BayesianFilterUpdater(new BayesianFilter(stat), new string[] { Folder("spam", "cheap viagra casino winner") },
				new string[] { Folder("ham", "project meeting agenda minutes") }, stat, 3000).DoUpdate();
			return stat;
		}

		private float Score(BayesianFilter filter, string body)
		{
			string file = Path.Combine(this.root, "message.eml");
			File.WriteAllText(file, "Subject: hello\r\n\r\n" + body + "\r\n");
			return new SpamChecker(file, filter).GetSpamProbability();
		}

		[Fact]
		public void Learn_FromSpamAndHamFolders_GivesTokenProbabilities()
		{
			BayesianFilter filter = new BayesianFilter(Learn());

			Assert.Equal(0.99, filter.GetSpamProbability("viagra"), 2);
			Assert.Equal(0.01, filter.GetSpamProbability("meeting"), 2);
			// Every message on both sides carries "Subject: note", so "subject" is seen equally
			// often as spam and ham, and that gives 0.40.
			Assert.Equal(0.40, filter.GetSpamProbability("subject"), 2);

			string dump = Path.Combine(this.root, "dump.txt");
			filter.Dump(dump);
			string[] lines = File.ReadAllLines(dump);
			Assert.Equal(8, lines.Length);
			// The first dumped line ends with the highest probability, 0.99.
			Assert.EndsWith(" 0.99", lines[0]);
			Assert.Contains("viagra 0.99", lines);
		}

		[Fact]
		public void Score_SpamAndHamMessagesWithFewTokens()
		{
			BayesianFilter filter = new BayesianFilter(Learn());

			// Words that were never learned, such as "for" and "a", do not pull the score away
			// from the learned spam words.
			Assert.True(Score(filter, "cheap viagra for a winner") > 0.99);
			Assert.True(Score(filter, "agenda for the project meeting") < 0.01);
		}

		[Fact]
		public void CalculateSpamProbability_CountsEachProbabilityOnce()
		{
			Assert.Equal(0.9f, BayesianFilter.CalculateSpamProbability(new float[] { 0.9f }), 4);
			// Two values combine as p1·p2 / (p1·p2 + (1−p1)(1−p2)): 0.72 / (0.72 + 0.02) =
			// 0.72/0.74.
			Assert.Equal(0.72f / 0.74f, BayesianFilter.CalculateSpamProbability(new float[] { 0.9f, 0.8f }), 4);
		}

		[Fact]
		public void SpamChecker_NewTokenReplacesTheWeakestSlot()
		{
			// alpha (0.92) takes the first slot, 14 unknown words (0.40) the rest; omega (0.99) must replace an unknown one.
			string stat = Path.Combine(this.root, "bayes.dat");
			// This test skips Folder, so it has to create the root itself.
			Directory.CreateDirectory(this.root);
			using (BinaryWriter w = new BinaryWriter(File.Create(stat)))
			{
				// Hand-written statistics: two uint values, then for each token its string and two
				// uint counts.
				w.Write(100u); w.Write(100u);
				w.Write("alpha"); w.Write(92u); w.Write(8u);
				w.Write("omega"); w.Write(99u); w.Write(1u);
			}
			string words = "";
			for (int i = 0; i < 14; i++)
				words += " " + (char)('a' + i) + "bc";
			string file = Path.Combine(this.root, "message.eml");
			// The leading blank line leaves the header empty, so every word is a body token.
			File.WriteAllText(file, "\r\nalpha" + words + " omega\r\n");

			SpamChecker checker = new SpamChecker(file, new BayesianFilter(stat));
			string[] significant = null;
			// The event reports the tokens that the checker kept as most significant.
			checker.mostSignificantWordsEvent = delegate(string[] tokens, float[] probabilities) { significant = tokens; };
			checker.GetSpamProbability();

			Assert.Contains("alpha", significant);
			Assert.Contains("omega", significant);
		}

		[Fact]
		public void LaterSpamOnlyUpdate_KeepsEarlierCountsOfBothSides()
		{
			string stat = Learn();

			// A second pass adds only spam messages, on top of the file that Learn wrote.
			new StatUpdater().UpdateSpamStatistics(stat, new string[] { Folder("spam2", "lottery prize") }, 10);

			BayesianFilter filter = new BayesianFilter(stat);
			filter.Load();
			Assert.Equal(2500u, ((Token) filter.tokenHT["viagra"]).spamCount);
			// Ham counts from the first training survive the spam-only update.
			Assert.Equal(5000u, ((Token) filter.tokenHT["meeting"]).hamCount);
			Assert.Equal(5000u, ((Token) filter.tokenHT["lottery"]).spamCount);
			Assert.Equal(0.99, filter.GetSpamProbability("viagra"), 2);
			Assert.Equal(0.01, filter.GetSpamProbability("meeting"), 2);
		}
	}
}
