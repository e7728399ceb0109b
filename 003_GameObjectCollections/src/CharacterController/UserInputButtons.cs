namespace GameObjectCollections.CharacterController
{
    public enum UserInputButtons
    {
        /// <summary>
        /// None is 0 and marks no button; the numeric order of the rest is fixed by position.
        /// </summary>
        None, A, B, X, Y, RB, LB, RT, LT, DPadUp, DPadDown, DPadLeft, DPadRight, Back, Start, A1, A2, BigX,
        LeftStickLeft, LeftStickRight, LeftStickButton, RightStickButton,
        /// <summary>
        /// Other names the menus and the button map use for the buttons above.
        /// </summary>
        DpadUp = DPadUp, DpadDown = DPadDown, DpadLeft = DPadLeft, DpadRight = DPadRight,
        DUp = DPadUp, DDown = DPadDown, DLeft = DPadLeft, DRight = DPadRight,
        Up = DPadUp, Down = DPadDown, Left = DPadLeft, Right = DPadRight,
        LShoulder = LB, RShoulder = RB, LTrigger = LT, RTrigger = RT,
        Accept = A, LeftFaceButton2 = B
    }
}
