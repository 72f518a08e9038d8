/*
 * Loads the shipped BadWordManager prefab and checks that both chat text and server names come
 * back with the matched word masked.
 */
using FireworksMania.UI;
using UnityEngine;
using Xunit;

namespace FireworksMania.Tests.Startup
{
    public class BadWordTests : GameTest
    {
        [Fact]
        public void ChatAndServerNamesAreFilteredWithTheShippedWordList()
        {
            RegisterStartPrefabs();
            Object.Instantiate(Resources.Load("Prefabs/UI/BadWordManager"));
            EngineLoop.Step();

            // The five-letter word in the chat line and the four-letter one in the server name
            // both come back as four asterisks.
            Assert.Equal("You ****, nice show!", BadWordManager.Instance.ParseForBadWords("You IDIOT, nice show!"));
            Assert.Equal("**** Fireworks", BadWordManager.Instance.ParseServerNameForBadWords("Noob Fireworks"));
        }
    }
}
