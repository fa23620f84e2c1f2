/*
 * Tests the generic singleton through a nested Probe that counts Init calls: Instance finds the
 * one object in the scene and inits it only once, and with none it returns null and logs an error.
 */
using UnityEngine;
using Xunit;

namespace JALRERA.Tests
{
	public class SingletonTests : GameTest
	{
		public class Probe : SingletonMonoBehaviour<Probe>
		{
			public int Inits;

			protected override void Init() { Inits++; }
		}

		[Fact]
		public void InstanceFindsItsObjectAndInitsOnce()
		{
			var probe = new GameObject("Probe").AddComponent<Probe>();

			Assert.Same(probe, Probe.Instance);
			Assert.Same(probe, Probe.Instance);
			Assert.Equal(1, probe.Inits);
		}

		[Fact]
		public void InstanceLogsAnErrorWhenThereIsNone()
		{
			Probe found = null;
			var printed = Printed(() => found = Probe.Instance);

			Assert.Null(found);
			Assert.Contains("is nothing", printed);
		}
	}
}
