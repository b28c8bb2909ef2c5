// Stand-in for the car physics engine (PelvaLix/CarX): the car description (XML-serializable setup of a car).
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace PelvaLix
{
    [Serializable]
    public class CarDesc
    {
        [Serializable]
        public class Weight
        {
            public float mass = 1300f;
            public float cgToFront = 1.25f;
            public float cgToRear = 1.35f;
            public float cgHeight = 0.5f;

            // body box in car space, from the model; not part of the saved setup
            [XmlIgnore]
            public Bounds bounds = new Bounds(new Vector3(0f, 0.65f, 0.05f), new Vector3(1.8f, 1.3f, 4.4f));
        }

        [Serializable]
        public class Engine
        {
            public float maxTorque = 430f;
            public float rpmAtMaxTorque = 5000f;
            public float idleRpm = 900f;
            public float revLimiter = 7800f;
            public float revLimiterStep = 500f;
            public float inertia = 0.22f;
            public float turboBoost = 0.6f;
        }

        [Serializable]
        public class Transmission
        {
            public GearType gearType = GearType.Rear;
            public float[] gearRatios = { 3.6f, 2.3f, 1.7f, 1.35f, 1.1f, 0.9f };
            public float reverseRatio = 3.2f;
            public float finalDrive = 3.5f;
            public float shiftTime = 0.25f;
        }

        [Serializable]
        public class Chassis
        {
            public float wheelRadius = 0.33f;
            public float frontGrip = 1.05f;
            public float rearGrip = 1.05f;
            public float maxSteerAngle = 55f;
            public float brakeForce = 11000f;
            public float brakeBias = 0.65f;
            public float handbrakeTorque = 3500f;
        }

        public Weight weight = new Weight();
        public Engine engine = new Engine();
        public Transmission transmission = new Transmission();
        public Chassis chassis = new Chassis();

        public CarDesc Copy()
        {
            return Clone(this);
        }

        private static CarDesc Clone(CarDesc src)
        {
            var d = new CarDesc();
            d.weight.mass = src.weight.mass;
            d.weight.cgToFront = src.weight.cgToFront;
            d.weight.cgToRear = src.weight.cgToRear;
            d.weight.cgHeight = src.weight.cgHeight;
            d.weight.bounds = src.weight.bounds;
            d.engine.maxTorque = src.engine.maxTorque;
            d.engine.rpmAtMaxTorque = src.engine.rpmAtMaxTorque;
            d.engine.idleRpm = src.engine.idleRpm;
            d.engine.revLimiter = src.engine.revLimiter;
            d.engine.revLimiterStep = src.engine.revLimiterStep;
            d.engine.inertia = src.engine.inertia;
            d.engine.turboBoost = src.engine.turboBoost;
            d.transmission.gearType = src.transmission.gearType;
            d.transmission.gearRatios = (float[])src.transmission.gearRatios.Clone();
            d.transmission.reverseRatio = src.transmission.reverseRatio;
            d.transmission.finalDrive = src.transmission.finalDrive;
            d.transmission.shiftTime = src.transmission.shiftTime;
            d.chassis.wheelRadius = src.chassis.wheelRadius;
            d.chassis.frontGrip = src.chassis.frontGrip;
            d.chassis.rearGrip = src.chassis.rearGrip;
            d.chassis.maxSteerAngle = src.chassis.maxSteerAngle;
            d.chassis.brakeForce = src.chassis.brakeForce;
            d.chassis.brakeBias = src.chassis.brakeBias;
            d.chassis.handbrakeTorque = src.chassis.handbrakeTorque;
            return d;
        }
    }
}
