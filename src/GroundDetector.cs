/*
 * Ground state for a car, rebuilt on every physics step. It counts the enabled wheels that have a
 * contact patch and those that rest on track surfaces, then derives the on-ground and off-road
 * flags. It also runs a flip detector: when at least two wheels lack contact long enough, a period
 * timer fires a callback that sets flipped.
 */
using UnityEngine;

public class GroundDetector
{
	#region GroundDetector: Public properties.

	public bool onGround => m_onGround;
	public bool offRoad => m_offRoad;

	public int WheelsCountOnTrack => m_wheelsCountOnTrack;
	public int wheelsCountOnGround => m_wheelsCountOnGround;
	public bool flipped => m_flipped;

	#endregion

	#region GroundDetector: private fields.

	private BaseCar m_baseCar;

	private bool m_onGround = true;
	private bool m_offRoad;
	private int m_wheelsCountOnTrack;
	private int m_wheelsCountOnGround;

	private readonly int m_flippedWheelsCount = 2;
	private readonly float m_flippedPeriod = 1.0f;
	private readonly float m_flippedSpeed = 0.5f;
	private readonly float m_flyBeforeFlippedPeriod = 4.0f;

	private PeriodTimer m_flippedPeriodTimer;
	private bool m_flipCandidate;
	private bool m_flipped;

	#endregion

	#region GroundDetector: public methods.

	public GroundDetector(BaseCar baseCar)
	{
		if (baseCar == null)
			GameLog.Print(AlertLevel.Error, "Debug", "GroundDetector::GroundDetector(): baseCar is null.");

		m_baseCar = baseCar;
		m_flippedPeriodTimer = new PeriodTimer(m_flippedPeriod, FlippedCallback);
	}

	public void FixedUpdate(float fixedDeltaTime)
	{
		m_onGround = false;
		m_offRoad = true;
		m_wheelsCountOnTrack = 0;
		m_wheelsCountOnGround = 0;
		int wheelsWithoutPatch = 0;

		if (m_baseCar?.carX == null)
			return;

		for (int i = 0; i < PelvaLix.Car.maxNumberOfWheels; ++i)
		{
			var wheel = m_baseCar.carX.GetWheel((PelvaLix.WheelIndex)i);

			if (!wheel.enabled)
				continue;

			if (wheel.HasPatch())
			{
				m_onGround = true;
				m_wheelsCountOnGround++;

				if (wheel.GetUserData(out var surfaceId) && surfaceId >= 0)
				{
					var template = CarXSurfaceManager.Get(surfaceId);

					if (template != null && template.isTrack)
					{
						m_wheelsCountOnTrack++;
					}
				}
			}
			else
			{
				wheelsWithoutPatch++;
			}
		}


		// Off-road means on the ground with no wheel on a track surface, so a car in the air is
		// not off-road.
		if (m_wheelsCountOnTrack != 0 || !m_onGround)
		{
			m_offRoad = false;
		}

		CheckFlip(fixedDeltaTime, wheelsWithoutPatch);
	}

	#endregion

	#region GroundDetector: private methods.

	/// <summary>
	/// With fewer than two wheels lacking contact, all flip state clears. Otherwise an airborne car
	/// becomes a candidate with a 4 s timer, and a grounded car at 0.5 m/s or less becomes a
	/// candidate with a plain timer reset. While grounded, going faster cancels the candidacy;
	/// while airborne, speed is ignored and the timer keeps running until the callback sets
	/// flipped, which then holds until contact returns.
	/// </summary>
	private void CheckFlip(float deltaTime, int wheelsWithoutPatch)
	{
		if (wheelsWithoutPatch < m_flippedWheelsCount)
		{
			m_flipped = false;
			m_flipCandidate = false;
			return;
		}

		if (m_flipped)
			return;

		if (m_flipCandidate)
		{
			if (!m_onGround)
			{
				m_flippedPeriodTimer.Update(deltaTime);
				return;
			}

			if (m_baseCar.carX.speedMPS > m_flippedSpeed)
			{
				m_flipCandidate = false;
				return;
			}

			m_flippedPeriodTimer.Update(deltaTime);
			return;
		}

		if (!m_onGround)
		{
			m_flipCandidate = true;
			m_flippedPeriodTimer.Reset(m_flyBeforeFlippedPeriod);
			return;
		}

		if (m_baseCar.carX.speedMPS <= m_flippedSpeed)
		{
			m_flipCandidate = true;
			m_flippedPeriodTimer.Reset();
		}
	}

	private void FlippedCallback()
	{
		m_flipped = true;
	}
	#endregion
}
