// The game's own enum (missing from the first commit): what StageContentChange reports as changed.
public enum SceneStategeType
{
    Character = 0,
    Team = 1,
    Stage = 2
}
