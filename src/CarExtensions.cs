/*
 * Extension helpers for cars. They predict short-term displacement from the current velocity and
 * acceleration, and they load a car description either from a cached profiles asset or from XML,
 * then apply it to the car. ParseDesc first tries the Desc schema and falls back to the CarDesc
 * schema, which it converts through GetDesc.
 */
using System;
using PelvaLix;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using Object = UnityEngine.Object;

public static class CarExtensions
{
	public static float CalcPrediction(this BaseCar car, float time, out Vector3 delta)
	{
		var transform = car.getTransform;
		var carX = car.carX;

		var forward = transform.forward;
		var right = transform.right;

		// Despite its name, this is the predicted velocity after time seconds: the current
		// velocity plus the longitudinal and lateral accelerations along the car's axes.
		var acceleration = carX.velocity + forward * carX.longAccel * time + right * carX.sideAccel * time;

		// Averaging the start and end velocities gives trapezoid displacement. For example, with
		// velocity 10 forward, longAccel 2 and time 1, the end velocity is 12 and delta is 11
		// forward, which the dot product returns.
		delta = (carX.velocity * time + acceleration * time) * 0.5f;
		return Vector3.Dot(delta, forward);
	}

	public static float CalcPrediction(this BaseCar car, Vector3 velocity, float time, out Vector3 delta)
	{
		var transform = car.getTransform;
		var carX = car.carX;

		var forward = transform.forward;
		var right = transform.right;

		var acceleration = velocity + forward * carX.longAccel * time + right * carX.sideAccel * time;

		delta = (velocity * time + acceleration * time) * 0.5f;
		return Vector3.Dot(delta, forward);
	}

	public static BaseCar.Desc InitDesc(this BaseCar car, string descName)
	{
		if (StaticDictionariesHolder.AssetOnlyMode)
			return GetDescFromAsset(car, descName, true);

		return ParseDesc(car, CarVisualManager.GetProfileData(descName), true);
	}

	private static CarProfilesAsset m_profilesDB = null;

	private static BaseCar.Desc GetDescFromAsset(this BaseCar car, string descName, bool apply = false)
	{
		// The asset is loaded once into the static field. A null result leaves the field null, so
		// the load is tried again on the next call.
		if (m_profilesDB == null)
			m_profilesDB = CarProfilesAsset.LoadDB();

		if (m_profilesDB != null)
		{
			var desc = m_profilesDB.Find(descName);

			if (desc == null) return null;

			if (apply)
				car.SetDesc(desc);

			return desc;
		}

		return null;
	}

	public static BaseCar.Desc ParseDesc(this BaseCar car, string data, bool apply = false)
	{
		BaseCar.Desc desc = null;
		if (!string.IsNullOrEmpty(data))
		{
			try
			{
				var reader = XmlReader.Create(new StringReader(data),
					new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });

				var serializer = new XmlSerializer(typeof(BaseCar.Desc));
				desc = (BaseCar.Desc)serializer.Deserialize(reader);
			}
			catch (InvalidOperationException)
			{
				try
				{
					var reader = XmlReader.Create(new StringReader(data),
						new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });

					var serializer = new XmlSerializer(typeof(CarDesc));
					var carDesc = (CarDesc)serializer.Deserialize(reader);

					desc = car.GetDesc(carDesc);
				}
				catch (Exception ex)
				{
					GameLog.Print(AlertLevel.FatalError, "System", "ParseDesc failed: " + ex.Message);
				}
			}
			catch (Exception ex)
			{
				GameLog.Print(AlertLevel.FatalError, "System", "ParseDesc failed: " + ex.Message);
			}
		}

		// The desc is applied only when parsing produced one. Check runs before SetDesc so that a
		// zero rev limiter step becomes 500 first.
		if (desc != null & apply)
		{
			desc.Check(car?.name);
			car.SetDesc(desc);
		}

		return desc;
	}

	public static void Check(this BaseCar.Desc desc, string sourceName)
	{
		if (desc.carXDesc.engine.revLimiterStep == 0)
			desc.carXDesc.engine.revLimiterStep = 500;
	}

}
