using PelvaLix;
using UnityEngine;

public class CarCustomRevLimiter : CARXBaseScript
{
	private const float maxRPM = 15000f;
	
	public float revBias = 200f;
	private float m_carXrevBias = 50f;
	private float m_revLim = 1000.0f;
	private float m_gateRPM = 15000f; //max rpm, above this rev limiter will start to reduce gas
	
	public bool smoothMode;

	private RaceCar m_raceCar;
	private Car m_carx;

	private FMODPopExhaust[] m_popSounds = new FMODPopExhaust[0];

	public RaceCar raceCar => m_raceCar ?? (m_raceCar = GetComponentInParent<RaceCar>());

	/// <summary>
	/// Gives up when there is no RaceCar above this object in the hierarchy.
	/// </summary>
	protected override bool OnEnableHandler()
	{
		if (!raceCar) return false;

		m_carx = raceCar.carX;

		// RevControl runs before every simulation step, so its rpm and throttle edits apply to
		// that step.
		Simulator.instance.OnPreSimulationEvent += RevControl;
		GameConsole.SetCmd("x_rcarxBias", () =>
		{
			// A failed parse leaves val at 0, so a bad argument sets the bias to 0. Only whole
			// numbers are accepted.
			int.TryParse(GameConsole.cmdArgs[1], out var val);
			m_carXrevBias = val;
		});
		GameConsole.SetCmd("x_rBias", () =>
		{
			int.TryParse(GameConsole.cmdArgs[1], out var val);
			revBias = val;
		});
		GameConsole.SetCmd("x_rSmooth", () =>
		{
			int.TryParse(GameConsole.cmdArgs[1], out var val);
			// Any nonzero value turns smooth mode on.
			smoothMode = val != 0;
		});
		
		return base.OnEnableHandler();
	}
	
	protected void Start()
	{
		m_popSounds = raceCar.GetComponentsInChildren<FMODPopExhaust>();
	}

	protected override void OnDisableHandler()
	{
		if (m_carx)
		{
			Simulator.instance.OnPreSimulationEvent -= RevControl;
		}
		base.OnDisableHandler();
	}

	private void Play()
	{
		foreach (var popSound in m_popSounds)
		{
			if(popSound.enabled)
				popSound.PlayRevLimit();
		}
	}

	protected void RevControl()
	{
		// Example: limiter 7000, m_carXrevBias 50, revBias 200. Rpm is clamped to 6950 and the
		// gate becomes 6800.
		m_revLim = m_carx.engineRevLimiter; //max rpm
			//Rev limiter updates

			//Feather, if cutoffreach is higher than rpm, it'll override game's, and will make game think that it's reached rpm. 
			if (m_carx.rpm >= m_revLim - m_carXrevBias)
			{
				m_carx.rpm = m_revLim - m_carXrevBias; //cutoff bias
				
				m_gateRPM = m_revLim - revBias; //gate , this value controls how much gas is cutoff
				Play();
			}


			// In smooth mode, 6950 rpm gives accelerate * (7000-6950)/6800, about 0.7% of the
			// throttle. Once rpm falls to the gate or below, the gate goes back to maxRPM.
			if (m_carx.rpm > m_gateRPM) //controlling gas
				m_carx.accelerate = smoothMode ? m_carx.accelerate * (m_revLim - m_carx.rpm) / m_gateRPM : 0; //reduce gas smootly. Or cut it off completeley.
			else
				m_gateRPM = maxRPM;  //if gas controlling is done, return things as they were. 
	}
}
