/*
 * Checks that no FileIOManager exists at first and that Instance keeps the first one added,
 * ignoring any later one.
 */
using QuavoTo;
using UnityEngine;
using Xunit;

namespace QuavoTo.Tests
{
	public class EngineTests
	{
		public EngineTests() { EngineHost.Reset(); }

		[Fact]
		public void SingletonIsTheFirstLiveInstance()
		{
			Assert.False(FileIOManager.IsInstantiated());
			var first = new GameObject("m").AddComponent<FileIOManager>();
			new GameObject("n").AddComponent<FileIOManager>();
			Assert.Same(first, FileIOManager.Instance);
		}
	}
}
