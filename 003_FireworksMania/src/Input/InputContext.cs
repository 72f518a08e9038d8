namespace FireworksMania.Input
{
    /// <summary>
    /// What the player's input currently drives; InputManager enables only the actions of the current context.
    /// </summary>
    public enum InputContext
    {
        GamePlay,
        GameMenu,
        GameInventory,
        GameToolMenu,
        TextInput,
        TextInputChat,
        TextInputGeneral
    }
}
