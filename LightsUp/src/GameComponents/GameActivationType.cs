/*
 * How the game page starts: New 1, Continue 2, Paused 3; StoryPage passes the name.
 */
namespace LightsUp.GameComponents {
    public enum GameActivationType {
        New = 1, Continue, Paused
    }

}
