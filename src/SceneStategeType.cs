// The game's own enum: what StageContentChange reports as changed.
public enum SceneStategeType
{
    Character = 0,
    Team = 1,
    Stage = 2
}
