/// <summary>
/// Spawn point of a cell, the same numbers as the CellModel spawn point constants.
/// </summary>
public enum SpawnPointType
{
	None = CellModel.FREE_SPAWN_POINT,
	Ball = CellModel.SPAWN_POINT,
	Monster = CellModel.MONSTER_SPAWN_POINT,
	Plate = CellModel.PLATE_SPAWN_POINT,
	ArtefactDigger = CellModel.ARTEFACT_DIGGER_SPAWN_POINT,
	ArtefactDragon = CellModel.ARTEFACT_DRAGON_SPAWN_POINT,
};
