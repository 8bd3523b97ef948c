// The game's own enum: the result screen's mode (2 = out of lives).
public enum SettleType
{
    Factory = 2
}
