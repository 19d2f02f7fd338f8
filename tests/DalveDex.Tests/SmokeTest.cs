using Xunit;
using ZenleRo.Functional;
public class SmokeTest { [Fact] public void Works() { Assert.True(Optional.Some(1).IsSome); } }
