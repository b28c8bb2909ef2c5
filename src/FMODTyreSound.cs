/*
 * Tyre audio. For each enabled wheel it reads the surface index stored on the wheel, lazily
 * creates a roll event and a skid event for that surface template, and marks whether each should
 * play this frame. Then every created sound gets its parameters and is started or stopped. The
 * skid event also receives a pitch from wheel spin mismatch and the rear wheels' averaged slip
 * ratio and slip angle.
 */
using PelvaLix;
using FMOD.Studio;
using UnityEngine;
using Debug = System.Diagnostics.Debug;
using STOP_MODE = FMOD.Studio.STOP_MODE;

public class FMODTyreSound : FMODBaseScript
{
	#region FMODTyreSound: Nested types.

	/// <summary>
	/// One FMOD event for one surface, in either the roll or the skid role. UpdateSound sets
	/// playingState each frame and SendParamsToFMOD consumes it, while lastPlayingState records
	/// whether the event is currently started.
	/// </summary>
	private class MaterialSound
	{
		public string name;

		public bool lastPlayingState;
		public bool playingState;

		public FMODEventNode node;

		public FMODEventNode.Parameter velocity;
		public FMODEventNode.Parameter pitch;
		public FMODEventNode.Parameter sr;
		public FMODEventNode.Parameter sa;
		public FMODEventNode.Parameter rpmParam;

		internal void SendParamsToFMOD(
			float velocityValue,
			float rpm,
			float pitchValue,
			float srValue,
			float saValue)
		{

			if (playingState)
			{
				if (!lastPlayingState)
				{
					node.Start();

					lastPlayingState = true;
				}

				velocity.SetValue(velocityValue);

				rpmParam.SetValue(rpm);

				if (pitch != null)
					pitch.SetValue(pitchValue);

				if (sr != null)
					sr.SetValue(srValue);

				if (sa != null)
					sa.SetValue(saValue);

				// Clearing the flag makes the event stop on the next call unless UpdateSound marks
				// it again, so a surface that no wheel touches goes silent.
				playingState = false;
			}
			else if (lastPlayingState)
			{
				node.Stop(STOP_MODE.IMMEDIATE);

				lastPlayingState = false;
			}
		}
	}
	#endregion

	#region FMODTyreSound: private fields.

	private float m_sTime;

	private MaterialSound[] m_skidSounds;
	private MaterialSound[] m_rollSounds;
	#endregion

	#region FMODTyreSound: CARXBaseScript methods implementation.

	protected override bool OnEnableHandler()
	{
		int count = CarXSurfaceManager.allTemplatesCount;

		// Both arrays are indexed by surface template index, with one slot per template, and
		// UpdateSound fills them lazily.
		m_skidSounds = new MaterialSound[count];
		m_rollSounds = new MaterialSound[count];

		return base.OnEnableHandler();
	}

	protected override void OnDisableHandler()
	{
		m_skidSounds = null;
		m_rollSounds = null;

		base.OnDisableHandler();
	}

	protected override void UpdateHandler(float dt)
	{
		base.UpdateHandler(dt);
	}
	#endregion

	#region FMODTyreSound: FMODBaseScript methods implementation.
	protected override void UpdateSound(float dt)
	{
		// m_sTime ramps up to about 0.15 s and wraps, giving GetSkidParams a sawtooth that scales
		// skid volume between 0.9 and about 1.0.
		m_sTime += dt;

		if (m_sTime > 0.15f)
			m_sTime = 0.0f;

		Car car = raceCar.carX;

		float vel = Mathf.Clamp01(car.speedMPS * 0.05f) * 100.0f;

		float skidValue = 0.0f;
		float skidVelo = 0.0f;
		float sumSR = 0.0f;
		float sumSA = 0.0f;
		float rpm = car.rpm;

		int rearWheelsCount = 0;

		for (int i = 0; i < 4; i++)
		{
			Wheel wheel = car.GetWheel((WheelIndex)i);

			if (!wheel.enabled)
				continue;

			// Indices 2 and 3 count as rear wheels, and only they feed the averaged slip ratio and
			// slip angle.
			if (i == 2 || i == 3)
			{
				sumSR += wheel.sr;
				sumSA += wheel.sa;
				rearWheelsCount++;
			}

			int materialIndex;
			if (wheel.GetUserData(out materialIndex) && materialIndex >= 0)
			{
				bool rollPlayingState = false;
				bool skidPlayingState = false;

				float skidVolume;
				GetSkidParams(m_sTime, wheel, out skidVolume);
				// skidValue is a maximum over the wheels seen so far, so the skid state given to a
				// later wheel's surface also reflects earlier wheels.
				skidValue = Mathf.Max(skidValue, skidVolume);

				rollPlayingState = car.speedKMH > 3;
				skidPlayingState = skidValue > 0.01f;

				float veloffset = Mathf.Abs(wheel.w - wheel.w0);
				if (veloffset < 0.0f)
					veloffset = 0.0f;
				if (veloffset > skidVelo)
					skidVelo = veloffset;

				if (materialIndex < m_rollSounds.Length)
				{
					if (m_rollSounds[materialIndex] == null)
						m_rollSounds[materialIndex] = CreateSound(materialIndex, false);
					m_rollSounds[materialIndex].playingState = rollPlayingState;
				}

				if (materialIndex < m_skidSounds.Length)
				{
					if (m_skidSounds[materialIndex] == null)
						m_skidSounds[materialIndex] = CreateSound(materialIndex, true);
					m_skidSounds[materialIndex].playingState = skidPlayingState;
				}
			}
		}

		if (rearWheelsCount > 0)
		{
			sumSR /= rearWheelsCount;
			sumSA /= rearWheelsCount;
		}

		for (int i = 0; i < m_skidSounds.Length; i++)
		{
			MaterialSound skidSound = m_skidSounds[i];
			if (skidSound != null)
				skidSound.SendParamsToFMOD(skidValue * 100.0f, rpm, 0.75f + skidVelo * 0.005f,
					sumSR, sumSA);

			MaterialSound rollSound = m_rollSounds[i];
			if (rollSound != null)
				rollSound.SendParamsToFMOD(vel, rpm, 0, 0, 0);
		}

		base.UpdateSound(dt);
	}

	private MaterialSound CreateSound(int materialIndex, bool isSkid)
	{
		CARXSurfaceTemplate template = CarXSurfaceManager.Get(materialIndex);

		MaterialSound materialSound = new MaterialSound();
		materialSound.name = $"{(isSkid ? "Skid" : "Roll")}-{template.name} [{materialIndex}]";

		if (CreateNode(ref materialSound.node,
		               isSkid ? template.wheelSfxData.skidSoundEvent : template.wheelSfxData.rollSoundEvent,
		               voidSoundEvent))
		{
			materialSound.velocity = materialSound.node.RegisterParameter("Velocity");

			materialSound.rpmParam = materialSound.node.RegisterParameter("RPM");
			if (isSkid)
			{
				materialSound.pitch = materialSound.node.RegisterParameter("Pitch");
				materialSound.sr = materialSound.node.RegisterParameter("SR");
				materialSound.sa = materialSound.node.RegisterParameter("SA");
			}
		}

		return materialSound;
	}

	/// <summary>
	/// Volume stays zero until the slip angle volume reaches 1.4 or the slip ratio volume reaches
	/// 0.6. Each excess then adds up to 1, and the sum is scaled by the jitter and by vertical load
	/// times 0.0003, capped at 2. For example, saVol 1.9, srVol 0.4, load 5000 and sTime 0 give 0.9
	/// × 0.5 × 1.5 = 0.675.
	/// </summary>
	private static void GetSkidParams(float sTime, Wheel wheel, out float volume)
	{
		const float kSaMin = 1.4f;
		const float kSrMin = 0.6f;

		if (wheel.saVol < kSaMin && wheel.srVol < kSrMin)
		{
			volume = 0.0f;
			return;
		}

		float skidK = Mathf.Clamp01(wheel.saVol - kSaMin) + Mathf.Clamp01(wheel.srVol - kSrMin);
		float rnd = sTime * 0.67f + 0.9f;

		volume = rnd * skidK * Mathf.Min(wheel.vertForce.y * 0.0003f, 2.0f);
	}

	#endregion
}
