using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameManagerTests
{
    [Fact]
    public void TrickAddsItsCoinsAndReduceCointsTakesThemBackToTheStock()
    {
        Engine.Reset();
        var game = new GameObject("GameManager").AddComponent<GameManager>();
        game.AddTrick(1);
        Assert.Equal(game._trickCoins, game._earnedCoins);
        game.AddTrick(0);
        game.ReduceCoints(game._trickCoins);
        Assert.Equal(game._trickCoins, game._earnedCoins);
    }
}
