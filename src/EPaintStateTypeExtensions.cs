/*
 * Maps each paint customization state to its matching paint game feature; any state without a case
 * falls back to Unknown.
 */
using DI;
using UnityEngine;

using P = DB.Meta.GameGlobalFeature;
using S = UIPaintCustomizationContext.EStateType;

static class EPaintStateTypeExtensions
{
	public static P AsGameFeature(this S stateType)
	{
		switch (stateType)
		{
			case S.Body:	return P.PaintCar;
			case S.Rims:	return P.PaintRim;
			case S.Spokes:	return P.PaintSpokes;
			case S.Glass:	return P.PaintGlass;
			case S.Smoke:	return P.PaintSmoke;
			default:		return P.Unknown;
		}
	}
}
