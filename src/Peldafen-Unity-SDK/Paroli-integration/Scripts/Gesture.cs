namespace PeldaFen.Gestures
{

    public partial class Gesture
    {
    }

}
