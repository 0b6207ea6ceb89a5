namespace LightsUp.GameLogics {
    // Summary:
    //     Specifies the state of the game
    public enum GameState {
        Idle, Burning, Bombing, Dropping, Filling, Chain, BugMoving, Gifting, LevelEnded
    }
}
