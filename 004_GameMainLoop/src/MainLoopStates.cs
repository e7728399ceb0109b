namespace GameMainLoop
{
    /// <summary>
    /// Stages of the main loop, from the intro movie through menus and tutorial to the running
    /// game.
    /// </summary>
    public enum MainLoopStates
    {
        Intro,            //The intro movie stage
        StartMenu,        //Welcome to the main menu stage
        RunningGame,      //Game Loop running
        MainMenu,         //The Main Menu stage before race start
        AvatarsWalkIn,    //player characters walk in and get their photos taken
        Test,             //generic test for bad staus
        Tutorial,
        RUSureMenu,
    }
}
