namespace AlvoLor.Input.UI
{
    /// <summary>
    /// An on-screen control read like a button and two axes; UpdateInput runs once per frame after
    /// reading.
    /// </summary>
    public interface IInputComponent
    {
        bool GetPressed();
        bool GetReleased();
        bool GetRepeat();
        float GetHorizontal();
        float GetVertical();
        void UpdateInput();
    }
}
