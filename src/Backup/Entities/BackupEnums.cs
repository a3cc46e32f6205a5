/*
 * Holds the enumerations the backup entities use for combat behaviour: on/off combat attributes,
 * tunable combat floats, movement style, engagement range and the response to a lost target. It
 * also holds a three-way Abort/Skip/Continue result for processing a unit. The types carry no
 * logic. Each member's meaning rests on the integer it holds, so stored numbers, not names, must
 * stay stable.
 */
namespace PolicingRedefined.Backup.Entities
{
    /// <summary>
    /// Every member has an explicit number, and the sequence skips values such as 8, 10, 16, 18–19
    /// and 32–33. Members therefore cannot be found by position, and a cast from an arbitrary int
    /// may give a value with no name. An unset field defaults to UseCover because it is 0.
    /// </summary>
    internal enum ECombatAttribute
    {
        UseCover = 0,

        UseVehicle = 1,

        DoDrivebys = 2,

        CanLeaveVehicle = 3,

        CanUseDynamicStrafeDecisions = 4,

        AlwaysFight = 5,

        FleeWhenInVehicle = 6,

        JustFollowVehicle = 7,

        /// <summary>
        /// A member added without a number takes the previous value plus one. Added after
        /// WillScanForDeadPeds it would get 10, which is free. Added after JustSeekCover it would
        /// get 12 and duplicate BlindfireWhenInCover.
        /// </summary>
        WillScanForDeadPeds = 9,

        JustSeekCover = 11,

        BlindfireWhenInCover = 12,

        Aggressive = 13,

        CanInvestigate = 14,

        CanUseRadio = 15,

        AlwaysFlee = 17,

        CanTauntInVehicle = 20,

        CanChaseTargetOnFoot = 21,

        WillDragInjuredPedsToSafety = 22,

        RequireLOSBeforeShooting = 23,

        UseProximityFiringRate = 24,

        DisableSecondaryTarget = 25,

        DisableEntryReactions = 26,

        PerfectAccuracy = 27,

        CanUseFrustratedAdvance = 28,

        MoveToLocationBeforeCoverSearch = 29,

        CanShootWithoutLOS = 30,

        MaintainMinDistanceToTarget = 31,

        UsePeekingVariations = 34,

        DisablePinnedDown = 35,

        DisablePinDownOthers = 36,

        OpenCombatWhenDefensiveAreaReached = 37,

        DisableBulletReactions = 38,

        CanBust = 39,

        IgnoredByOtherPedsWhenWanted = 40,

        CanCommandeerVehicles = 41,

        CanFlank = 42,

        SwitchToAdvanceIfCantFindCover = 43,

        SwitchToDefensiveIfInCover = 44,

        ClearPrimaryDefensiveAreaWhenReached = 45,

        CanFightArmedPedsWhenNotArmed = 46,

        EnableTacticalPointsWhenDefensive = 47,

        DisableCoverArcAdjustments = 48,

        UseEnemyAccuracyScaling = 49,

        CanCharge = 50,

        RemoveAreaSetWillAdvanceWhenDefensiveAreaReached = 51,

        UseVehicleAttack = 52,

        UseVehicleAttackIfVehicleHasMountedGuns = 53,

        AlwaysEquipBestWeapon = 54,

        CanSeeUnderwaterPeds = 55,

        DisableAimAtAITargetsInHelis = 56,

        DisableSeekDueToLineOfSight = 57,

        DisableFleeFromCombat = 58,

        DisableTargetChangesDuringVehiclePursuit = 59,

        CanThrowSmokeGrenade = 60,

        ClearAreaSetDefensiveIfDefensiveCannotBeReached = 62,

        DisableBlockFromPursueDuringVehicleChase = 64,

        DisableSpinoutDuringVehicleChase = 65,

        DisableCruiseInFrontDuringBlockDuringVehicleChase = 66,

        CanIgnoreBlockedLOSWeighting = 67,

        DisableReactToBuddyShot = 68,

        PreferNavmeshDuringVehicleChase = 69,

        AllowedToAvoidOffroadDuringVehicleChase = 70,

        PermitChargeBeyondDefensiveArea = 71,

        UseRocketsAgainstVehiclesOnly = 72,

        DisableTacticalPointsWithoutClearLOS = 73,

        DisablePullAlongsideDuringVehicleChase = 74,

        DisableAllRandomsFlee = 78,

        WillGenerateDeadPedSeenScriptEvents = 79,

        UseMaxSenseRangeWhenReceivingEvents = 80,
        
        RestrictInVehicleAimingToCurrentState = 81,

        UseDefaultBlockedLOSPositionAndDirection = 82,

        RequiresLOSToAim = 83,

        CanCruiseAndBlockInVehicle = 84,

        PreferAirCombatWhenInAircraft = 85,

        AllowDogfighting = 86,

        PreferNonAircraftTargets = 87,

        PreferKnownTargetsWhenCombatClosestTarget = 88,

        ForceCheckAttachAngleForMountedGuns = 89,

        BlockFireForVehiclePassengerMountedGuns = 90
    }

    /// <summary>
    /// Members are numbered implicitly from 0 (BlindfireChance) to 29 (WeaponDamageModifier), so
    /// each value depends on its position. Inserting a member anywhere except just before
    /// MaxCombatFloats renumbers every member after it.
    /// </summary>
    internal enum ECombatAttributeFloats
    {
        BlindfireChance,

        BurstDurationInCover,

        MaxShootingDistance,

        TimeBetweenBurstsInCover,

        TimeBetweenPeeks,

        StrafeWhenMovingChance,

        WeaponAccuracy,

        FightProficiency,

        WalkWhenStrafingChance,

        HeliSpeedModifier,

        HeliSensesRange,

        AttackWindowDistanceForCover,

        TimeToInvalidateInjuredTarget,

        MinDistanceToTarget,

        BulletImpactDetectionRange,

        AimTurnThreshold,

        OptimalCoverDistance,

        CarSpeedModifier,

        SpeedToFleeInVehicle,

        TriggerChargeTimeNear,

        TriggerChargeTimeFar,

        MaxDistanceToHearEvents,

        MaxDistanceToHearEventsUsingLOS,

        HomingRocketBreakLockAngle,

        HomingRocketBreakLockAngleClose,

        HomingRocketBreakLockAngleCloseDistance,

        HomingRocketTurnRateModifier,

        TimeBetweenAggressiveMovesDuringVehicleChase,

        MaxVehicleTurretFiringRange,

        WeaponDamageModifier,

        /// <summary>
        /// Equals 30, the number of members above it, so it works as a count or array size for
        /// them. It keeps that meaning only while it stays last.
        /// </summary>
        MaxCombatFloats
    }

    internal enum ECombatMovement
    {
        Stationary,

        Defensive,

        WillAdvance,

        WillRetreat
    }

    /// <summary>
    /// Numbered 0 to 3 from Near to VeryFar, so numeric order follows the listed order.
    /// </summary>
    internal enum ECombatRange
    {
        Near,

        Medium,

        Far,

        VeryFar
    }

    internal enum ETargetLossResponse
    {
        ExitTask,

        NeverLoseTarget,

        SearchForTarget
    }

    /// <summary>
    /// Abort is 0, so a default or unset EUnitProcess reads as Abort rather than Continue.
    /// </summary>
    internal enum EUnitProcess
    {
        Abort,

        Skip,

        Continue
    }
}
