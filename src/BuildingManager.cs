/*
 * Keeps an in-memory list of Location buildings that callers add, look up by predicate and remove.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class BuildingManager
{
	private readonly List<Location> buildingList = new List<Location>();

	public void AddBuilding(Location building)
	{
		buildingList.Add(building);
	}

	public Location GetBuilding(Func<Location, bool> predicate = null)
	{
		// A null predicate matches nothing, so this returns the default value rather than the
		// first building.
		return buildingList.FirstOrDefault(location => predicate != null && predicate(location));
	}

	public void RemoveBuilding(Location building)
	{
		if (buildingList.Contains(building))
		{
			buildingList.Remove(building);
		}
	}
}
