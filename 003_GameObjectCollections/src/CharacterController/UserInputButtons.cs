namespace GameObjectCollections.CharacterController
{
    public enum UserInputButtons
    {
        /// <summary>
        /// None is 0 and marks no button; the numeric order of the rest is fixed by position.
        /// </summary>
        None, A, B, X, Y, RB, LB, RT, LT, DPadUp, DPadDown, DPadLeft, DPadRight, Back, Start, A1, A2, BigX
    }
}
