/*
 * Drives an input overlay that shows what the player presses next to what the car applies. Each
 * LateUpdate copies the raw action values from the input manager and, when a player car exists,
 * the values the car actually uses into bindable properties. The r_input console command
 * registered in OnActivate shows or hides the overlay, and the console's r_input value decides
 * whether it stays up right after activation.
 */
using System;
using Binding;
using Binding.Base;
using UnityEngine;

public class UIInputOverlayContext : BaseBindingBehaviourTarget
{
	public FloatProperty steerLI = new FloatProperty();

	public FloatProperty steerRI = new FloatProperty();

	public FloatProperty steer = new FloatProperty();

	public FloatProperty momentLI = new FloatProperty();

	public FloatProperty momentRI = new FloatProperty();

	public BoolProperty momentVisible = new BoolProperty();

	public FloatProperty clutchI = new FloatProperty();

	public FloatProperty clutch = new FloatProperty();

	public FloatProperty brakeI = new FloatProperty();

	public FloatProperty brake = new FloatProperty();

	public FloatProperty accelI = new FloatProperty();

	public FloatProperty accel = new FloatProperty();

	public FloatProperty handbrakeI = new FloatProperty();

	public FloatProperty handbrake = new FloatProperty();

	protected override void OnActivate()
	{
		base.OnActivate();
		GameConsole.SetCmd("r_input", delegate
		{
			// Exactly one argument is expected, because cmdArgs holds the command name at index 0.
			if (GameConsole.cmdArgs.Length != 2)
			{
				return;
			}
			// A failed parse leaves result at 0, so a non-numeric argument hides the overlay just
			// as "0" does. Example: "r_input 11" pushes the overlay with the moment bars shown,
			// while "r_input 1" pushes it without them.
			int.TryParse(GameConsole.cmdArgs[1], out var result);
			if (result == 0)
			{
				if (base.gameObject.activeSelf)
				{
					Hide();
				}
			}
			else
			{
				momentVisible.value = result == 11;
				if (!base.gameObject.activeInHierarchy)
				{
					owner.Push<UIInputOverlayContext>();
				}
			}
		}, GameConsole.Flags.None);
		// Hides right after activation unless the r_input console value is true.
		if (!GameConsole.Bool["r_input"])
		{
			Hide();
		}
	}

	protected override bool OnEscape()
	{
		return false;
	}

	public void LateUpdate()
	{
		GameInput.InputManager instance = GameInput.InputManager.instance;
		steer.value = instance.GetActionValue(GameInput.ActionType.Turn);
		clutch.value = instance.GetActionValue(GameInput.ActionType.Clutch);
		brake.value = instance.GetActionValue(GameInput.ActionType.Brake);
		accel.value = instance.GetActionValue(GameInput.ActionType.Accelerate);
		handbrake.value = instance.GetActionValue(GameInput.ActionType.HandBrake);
		RaceCar car = PlayerCarControl.instance.car;
		// Without a car, the raw pedal and steer fields above still update while the car-side
		// fields keep their last values.
		if (!car)
		{
			return;
		}
		PelvaLix.Car carX = car.carX;
		if (!carX)
		{
			return;
		}
		// Splits the signed steer into two non-negative halves: a steer of -0.4 gives steerLI 0
		// and steerRI 0.4, and a steer of 0.25 gives 0.25 and 0. The aligning moment below is
		// split the same way.
		steerLI.value = Mathf.Max(0f, carX.GetSteer());
		steerRI.value = 0f - Mathf.Min(0f, carX.GetSteer());
		momentLI.value = Mathf.Max(0f, carX.steerAlignMom);
		momentRI.value = 0f - Mathf.Min(0f, carX.steerAlignMom);
		clutchI.value = carX.clutch;
		brakeI.value = carX.brake;
		accelI.value = carX.accelerate;
		handbrakeI.value = carX.handbrake;
	}
}
