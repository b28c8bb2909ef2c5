/*
 * Drives a drift-angle gauge. Each LateUpdate, unless the inclinometer mode is off or no
 * controller is set, it shows the clamped drift angle, tilts an arrow with the drift, and eases
 * the gauge alpha and arrow colour toward the drift state. Init must run before the first
 * LateUpdate, which reads m_globals before anything else.
 */
using HUD;
using PrefsModels;
using UnityEngine;

public class UIHUDDriftAnglesContext : Binding.Base.BehaviourBindingTarget
{
	protected GlobalModel m_globals;

	private DriftController m_driftController;

	private const float maxLimit = 120f;

	private const float angleMax = 20f;

	private const float fadeInSpeed = 2f;

	private const float fadeOutSpeed = 5f;

	private const float preLimitValue = 85f;

	private Binding.IntProperty m_angleNum = new Binding.IntProperty(0);

	private Binding.FloatProperty m_angleCar = new Binding.FloatProperty(0f);

	private Binding.FloatProperty m_alpha = new Binding.FloatProperty(0f);

	private Binding.ColorProperty m_arrowColor = new Binding.ColorProperty(Color.white);

	private Color idleColor = Color.white;

	private Color limitColor = Color.red;

	private float dtTemp;

	private void OnDisable()
	{
		m_alpha.value = 0f;
		m_angleNum.value = 0;
		m_angleCar.value = 0f;
		m_arrowColor.value = idleColor;
	}

	public void Init(GlobalModel globals, DriftController driftController)
	{
		m_globals = globals;
		m_driftController = driftController;
	}

	private void LateUpdate()
	{
		if (m_globals.inclinometerMode == GlobalModel.InclinometerMode.Off || m_driftController == null)
		{
			if (m_alpha.value > 0f)
			{
				m_alpha.value = 0f;
			}
		}
		else
		{
			Refresh(Time.deltaTime);
		}
	}

	private void Refresh(float dt)
	{
		if (m_driftController.isDrift)
		{
			float num = Mathf.Clamp(m_driftController.driftAngle, 0f, 120f);
			m_angleNum.value = Mathf.FloorToInt(num);
			// An angle of 0 to 120 maps to 0 to 20 degrees of arrow tilt, signed by direction, so
			// 60 gives 10.
			m_angleCar.value = m_driftController.signAngle * Mathf.Lerp(0f, 20f, num / 120f);
		}
		else
		{
			m_angleCar.value = Mathf.LerpAngle(m_angleCar.value, 0f, dt);
		}
		FadeAndFill(dt);
	}

	private void FadeAndFill(float dt)
	{
		float num = 0f;
		float num2 = 2f;
		if (m_driftController.isDrift)
		{
			num = 1f;
			// Alpha eases in by five times dt per frame while drifting, and out by two times dt
			// otherwise.
			num2 = 5f;
		}
		m_alpha.value = Mathf.Lerp(m_alpha.value, num, dt * num2);
		if (m_driftController.driftAngle >= 85f)
		{
			// From 85 to 120 degrees the colour blend goes from 0 to 1, so 102.5 gives 0.5. Below
			// 85 it decays back toward the idle colour.
			dtTemp = (m_driftController.driftAngle - 85f) / 35f;
		}
		else
		{
			dtTemp = Mathf.Lerp(dtTemp, 0f, dt);
		}
		m_arrowColor.value = Color.Lerp(idleColor, limitColor, dtTemp);
	}
}
