/*
 * Nine car attachment slots; the tens digit gives the row (1 front to 3 rear) and the units digit
 * the side (0 left to 2 right).
 */
namespace Derby.Customization.Test
{
    public enum CarAttachmentPosition
    {
        FrontLeft = 10,
        FrontCenter = 11,
        FrontRight = 12,

        MiddleLeft = 20,
        MiddleCenter = 21,
        MiddleRight = 22,

        RearLeft = 30,
        RearCenter = 31,
        RearRight = 32,
    }
}
