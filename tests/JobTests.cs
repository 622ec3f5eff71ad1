using System.Linq;
using Parse;
using UnityEngine;
using Xunit;

public class JobTests
{
	[Fact]
	public void Job01_LaunchUpToDateWithNoSavedLoginOpensLogin()
	{
		Play p = new Play().Do("wait 3");
		Assert.StartsWith("== Login ==", p.Screen);
		Assert.Contains("button loginButton (disabled)", p.Screen);
	}
}
