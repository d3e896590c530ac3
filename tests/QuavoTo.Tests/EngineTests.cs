using System.Collections;
using System.Collections.Generic;
using QuavoTo;
using UnityEngine;
using Xunit;

namespace QuavoTo.Tests
{
	public class EngineTests
	{
		public EngineTests() { EngineHost.Reset(); }

		class Probe : MonoBehaviour
		{
			public List<string> log = new List<string>();
			void Awake() { log.Add("Awake"); }
			void OnEnable() { log.Add("OnEnable"); }
			void Start() { log.Add("Start"); }
			void Update() { log.Add("Update"); }
			void OnDestroy() { log.Add("OnDestroy"); }
			public IEnumerator Wait() { yield return new WaitForSeconds(0.5f); log.Add("waited"); yield return Nested(); }
			IEnumerator Nested() { yield return null; log.Add("nested"); }
		}

		[Fact]
		public void LifecycleAndCoroutinesRunFrameByFrame()
		{
			var p = new GameObject("a").AddComponent<Probe>();
			p.StartCoroutine(p.Wait());
			EngineHost.RunFrames(2, 0.2f);
			Assert.Equal(new[] { "Awake", "OnEnable", "Start", "Update", "Update" }, p.log);
			EngineHost.RunFrame(0.2f);
			Assert.Contains("waited", p.log);
			Assert.DoesNotContain("nested", p.log);
			EngineHost.RunFrame(0.2f);
			Assert.Contains("nested", p.log);
			Object.Destroy(p.gameObject);
			Assert.False(p);
			Assert.Equal("OnDestroy", p.log[p.log.Count - 1]);
		}

		[Fact]
		public void TransformMathsRoundTrips()
		{
			var parent = new GameObject("p").transform;
			parent.localPosition = new Vector3(10, 0, 0);
			parent.localScale = new Vector3(2, 2, 1);
			parent.localEulerAngles = new Vector3(0, 0, 90);
			var child = new GameObject("c").transform;
			child.SetParent(parent, false);
			child.localPosition = new Vector3(1, 0, 0);
			Assert.True((child.position - new Vector3(10, 2, 0)).magnitude < 1e-4f);
			Assert.True((parent.InverseTransformPoint(child.position) - child.localPosition).magnitude < 1e-4f);
			Assert.Same(child, GameObject.Find("p/c").transform);
		}

		[Fact]
		public void SingletonIsTheFirstLiveInstance()
		{
			var first = new GameObject("m").AddComponent<FileIOManager>();
			new GameObject("n").AddComponent<FileIOManager>();
			Assert.Same(first, FileIOManager.Instance);
		}
	}
}
