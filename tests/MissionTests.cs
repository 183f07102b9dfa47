/*
 * Exercises the Mission_Chase mission: its registration, start at the person point, package
 * pickup, steal, recovery and delivery, then star rating and the saved completion. "trigger"
 * commands simulate a car touching a named object. Tests read state from the MissionHandler
 * returned by M, from the positions of the targets and package dummy, and from the InstructorLabel
 * text. Hit waits past a one-second guard before each touch, so two Hits in a row on the same
 * target give a pickup and then a delivery.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MissionTests
{
    /// <summary>
    /// The handler is looked up again on every access.
    /// </summary>
    static MissionHandler M { get { return GameObject.Find("Mission_Chase").GetComponent<MissionHandler>(); } }

    static Vector3 At(string name) { return GameObject.Find(name).transform.position; }

    /// <summary>
    /// Returns the name of the first car whose name has the prefix; per the assertions, xF_ cars
    /// are on the player's team and xO_ cars are on the other team.
    /// </summary>
    static string Car(string prefix) { return Object.FindObjectsOfType<Motorcycle_Controller>().First(c => c.name.StartsWith(prefix)).name; }

    static string Said() { return GameObject.Find("InstructorLabel").GetComponent<UILabel>().text; }

    /// <summary>Waits out the one-second guard, then OBJ touches the target.</summary>
    static void Hit(string target, string car)
    {
        // The 1.1-second wait clears the guard; a touch 0.5 seconds into the chase is ignored.
        World.Run("wait 1.1");
        World.Run("trigger " + target + " " + car);
    }

    static void StartChase()
    {
        World.Start();
        World.Round();
        World.Run("trigger personpoint player");
    }

    /// <summary>
    /// The first Hit picks the package up at the target; the second touches that target again once
    /// it has moved to the dropoff.
    /// </summary>
    static void Deliver(string car, string target)
    {
        Hit(target, car);
        Hit(target, car);
    }

    [Fact]
    public void ATickingRoundRegistersTheMissionWithItsSavedStarsAtThePersonPoint()
    {
        World.Start();
        PlayerPrefs.SetInt("mission_chase", (int)MissionHandler.CompletionTypes.OtherTwoStar);
        Screen_Manager.Instance.Screen_MainGame(true);
        World.Frames(10);
        // A round entered without the HUD does not tick, so nothing registers.
        Assert.Empty(MissionManager.missions);

        Screen_Manager.Instance.Element_MobileHUD();
        World.Run("move GameCamera 200 10 -195");
        World.Frames(2);
        Assert.Equal(new[] { M }, MissionManager.missions);
        // The marker sits at (0,0) relative to the camera placed at (200, −195), and its sprite
        // reflects the saved OtherTwoStar rating.
        Assert.Contains("sprite marker_ng_tex_4star_fourstar: ng_tex_4star_twostar_other at (0.0, 0.0, 0.0)", World.Screen());
    }

    [Fact]
    public void ThePlayersCarAtThePersonPointStartsTheChase()
    {
        World.Start();
        World.Round();
        World.Run("trigger personpoint TrafficCar");
        // Only the player's car starts the chase at the person point.
        Assert.Null(MissionManager.currentMission);

        World.Run("trigger personpoint player");
        World.Frames(1);
        Assert.Equal(M, MissionManager.currentMission);
        Assert.Contains("PlayOneShot: hey", World.Log);
        Motorcycle_Controller player = Motorcycle_Controller.playerCar;
        Assert.True(player.isInTeam && player.isPlayerTeam);
        Assert.Equal(At("start_friendly_0"), player.transform.position);
        Motorcycle_Controller partner = GameObject.Find(Car("xF_")).GetComponent<Motorcycle_Controller>();
        // The partner is AI-driven on the player's team, with CarMain disabled, and aims at the
        // player target.
        Assert.True(partner.isAI && partner.isPlayerTeam && !partner.GetComponent<CarMain>().enabled);
        Assert.Equal(At("start_friendly_1"), partner.transform.position);
        Assert.Equal(M.playerTarget, partner.GetComponent<AIHandler>().overrideTarget);
        Motorcycle_Controller[] gang = Object.FindObjectsOfType<Motorcycle_Controller>().Where(c => c.name.StartsWith("xO_")).ToArray();
        Assert.Equal(new[] { At("start_other_0"), At("start_other_1") }, gang.Select(c => c.transform.position));
        Assert.All(gang, c => Assert.Equal(M.aiTarget, c.GetComponent<AIHandler>().overrideTarget));
        Assert.Equal(At("pickup_0"), At("dummy_contra"));
        Assert.Equal(At("pickup_0"), At("target_player"));
        // At the start, the package dummy and both targets sit at pickup_0.
        Assert.Equal(At("pickup_0"), At("target_ai"));
    }

    [Fact]
    public void PickupStealRecoveryAndDeliveryMoveThePackage()
    {
        StartChase();
        string gang = Car("xO_"), partner = Car("xF_");
        World.Run("wait 0.5");
        World.Run("trigger target_player player");
        // This touch comes before the guard ends, so nobody holds the package.
        Assert.Null(M.bearer);

        Hit("target_player", "player");
        Assert.Equal(Motorcycle_Controller.playerCar, M.bearer);
        Assert.Contains("YOU[-] have the package!", Said());
        World.Frames(1);
        Assert.Equal(At("dropoff_friendly_0"), At("target_player"));
        // The next frame moves the player target to the friendly dropoff, and the other team's
        // target follows the player carrying the package.
        Assert.Equal(Motorcycle_Controller.playerCar.transform.position, At("target_ai"));

        Hit("target_ai", gang);
        Assert.Equal(gang, M.bearer.name);
        Assert.False(Motorcycle_Controller.playerCar.isBearer);
        Assert.Contains("GANG[-] stole the package!", Said());
        World.Frames(1);
        // After the steal, the roles swap: the gang heads for dropoff_other_0 and the player
        // target follows the gang car.
        Assert.Equal(At("dropoff_other_0"), At("target_ai"));
        World.Run("move " + gang + " 250 0 -150");
        World.Frames(1);
        Assert.Equal(At(gang), At("target_player"));

        Hit("target_player", partner);
        Assert.Equal(partner, M.bearer.name);
        // A partner touching the gang carrier at the player target takes the package back.
        Assert.Contains("PARTNER[-] recovered the package!", Said());

        Hit("target_player", partner);
        // The partner's delivery scores for the player team and moves the route on to pickup_1.
        Assert.Equal(1, M.playerScore);
        Assert.False(M.bearer.isBearer);
        World.Frames(1);
        Assert.Equal(At("pickup_1"), At("dummy_contra"));
        Assert.Equal(At("pickup_1"), At("target_player"));
        Assert.Equal(At("pickup_1"), At("target_ai"));
    }

    [Fact]
    public void APartnerOrGangPickupGetsItsLineAndEitherTeamsDeliveryMovesTheRouteOn()
    {
        StartChase();
        string gang = Car("xO_"), partner = Car("xF_");
        Hit("target_player", partner);
        // The partner's pickup line reads "PARTNER [-]" with a space, unlike the other lines.
        Assert.Contains("PARTNER [-] has the contraband!", Said());
        Hit("target_player", partner);

        Hit("target_ai", gang);
        Assert.Contains("GANG[-] has the contraband!", Said());
        World.Frames(1);
        Assert.Equal(At(gang), At("target_player"));
        // The route is at index 1 after the first delivery, so the gang's dropoff is
        // dropoff_other_1.
        Assert.Equal(At("dropoff_other_1"), At("target_ai"));
        Hit("target_ai", gang);
        Assert.Equal(1, M.enemyScore);
        // The gang's delivery scores for the enemy and sends the route from pickup_1 back to
        // pickup_0, so the route wraps.
        Assert.Equal(At("pickup_0"), At("dummy_contra"));
        // At one delivery each, the chase is still running.
        Assert.Equal(M, MissionManager.currentMission);
    }

    [Fact]
    public void DeliveringOncePerPickupEndsACleanRunWithFourSavedStars()
    {
        StartChase();
        Deliver("player", "target_player");
        Deliver("player", "target_player");
        World.Frames(1);

        Assert.Null(MissionManager.currentMission);
        // Two player deliveries with no losses save FourStar and count 4 stars.
        Assert.Equal((int)MissionHandler.CompletionTypes.FourStar, PlayerPrefs.GetInt("mission_chase"));
        Assert.Equal(4, CollectyCoin.totalStars);
        Assert.Null(GameObject.Find("target_player"));
        Assert.Contains(": ng_tex_4star_fourstar at", World.Screen());
    }

    [Fact]
    public void ALateRunThatTheGangWinsLosesStarsTwoAndFourButNeverLowersTheSavedRating()
    {
        World.Start();
        PlayerPrefs.SetInt("mission_chase", (int)MissionHandler.CompletionTypes.FourStar);
        World.Round();
        // A two-second limit makes the run late, which costs star 2.
        M.allotedTime = 2f;
        World.Run("trigger personpoint player");
        string gang = Car("xO_");
        Deliver(gang, "target_ai");
        Deliver(gang, "target_ai");
        Deliver("player", "target_player");
        Deliver("player", "target_player");

        Assert.Null(MissionManager.currentMission);
        // Index 2 of getStarStates is the just-finished run: stars 2 and 4 are lost.
        Assert.Equal(new[] { true, false, true, false }, M.getStarStates()[2]);
        // Exactly one losing sound plays, either ouch or toobad.
        Assert.Single(World.Log.Split('\n'), l => l.StartsWith("AudioSource.PlayOneShot: ouch") || l.StartsWith("AudioSource.PlayOneShot: toobad"));
        // The saved FourStar stays, even though this run rated lower.
        Assert.Equal((int)MissionHandler.CompletionTypes.FourStar, PlayerPrefs.GetInt("mission_chase"));
    }

    [Fact]
    public void EndMapsTheStarsOntoTheSavedRatingAndTheMarkerSprite()
    {
        World.Start();
        World.Round();
        // stars 1-4 held -> saved rating, then what the rating reads back as
        var table = new (bool[] held, MissionHandler.CompletionTypes saved, MinimapManager.MarkerSprites sprite, int stars)[] {
            (new[] { false, true, true, true }, MissionHandler.CompletionTypes.NoStars, MinimapManager.MarkerSprites.ng_tex_4star_nostar, 0),
            (new[] { true, false, false, false }, MissionHandler.CompletionTypes.ThreeStar, MinimapManager.MarkerSprites.ng_tex_4star_threestar, 3),
            (new[] { true, true, false, false }, MissionHandler.CompletionTypes.TwoStar, MinimapManager.MarkerSprites.ng_tex_4star_twostar, 2),
            (new[] { true, false, true, false }, MissionHandler.CompletionTypes.OtherTwoStar, MinimapManager.MarkerSprites.ng_tex_4star_twostar_other, 2),
            (new[] { true, false, false, true }, MissionHandler.CompletionTypes.FourStar, MinimapManager.MarkerSprites.ng_tex_4star_fourstar, 4),
        };
        foreach (var row in table)
        {
            M.star1 = row.held[0]; M.star2 = row.held[1]; M.star3 = row.held[2]; M.star4 = row.held[3];
            // Star 1 gates every rating; with it held, star 2 gives TwoStar, star 3 OtherTwoStar,
            // star 4 FourStar, and none of them ThreeStar, read back as 3 stars.
            M.end(true);
            Assert.Equal(row.saved, (MissionHandler.CompletionTypes)PlayerPrefs.GetInt("mission_chase"));
            Assert.Equal(row.sprite, M.getMarkerSprite());
            Assert.Equal(row.stars, M.numStars);
        }
        // OneStar reads as 1 star but shares the threestar marker sprite.
        M.currentCompletion = MissionHandler.CompletionTypes.OneStar;
        Assert.Equal(MinimapManager.MarkerSprites.ng_tex_4star_threestar, M.getMarkerSprite());
        Assert.Equal(1, M.numStars);
    }

    [Fact]
    public void OnlyAFlipAfterTheFirstFiveSecondsLosesTheNoDamageStar()
    {
        StartChase();
        World.Run("wait 4");
        World.Run("move player 190 0 -200 180 0 0");
        World.Frames(1);
        World.Run("move player 190 0 -200 0 0 0");
        World.Run("trigger Mission_Chase player");
        // A flip within the first five seconds keeps star 3, the no-damage star, and prints no
        // wreck message.
        Assert.True(M.getStarStates()[2][2]);
        Assert.DoesNotContain("Wrecked it!", World.Log);

        World.Run("trigger personpoint player");
        World.Run("wait 5.1");
        World.Run("move player 190 0 -200 180 0 0");
        World.Frames(1);
        // After 5.1 seconds of a restarted chase, a flip shows "Wrecked it!" and star 3 is lost.
        Assert.Contains("Wrecked it!", Said());
        World.Run("trigger Mission_Chase player");
        Assert.False(M.getStarStates()[2][2]);
    }

    [Fact]
    public void TheGarageCancelsARunningChaseWithoutStars()
    {
        StartChase();
        World.Run("wait 1");
        Screen_Manager.Instance.Screen_Garage();
        World.Frames(1);
        Assert.Null(MissionManager.currentMission);
        // Cancelling through the garage leaves every star unset and saves no rating.
        Assert.Equal(new[] { false, false, false, false }, M.getStarStates()[2]);
        Assert.Equal(0, PlayerPrefs.GetInt("mission_chase"));
        // This call only cancels the chase; CarSelect is not among the shown panels.
        Assert.DoesNotContain("CarSelect", World.Screen().Split('\n')[1]);
    }

    [Fact]
    public void MissionSoundsPlayTheirClips()
    {
        World.Start();
        World.Round();
        MissionManager.self.doPoliceSounds = true;
        World.Run("trigger personpoint player");
        Hit("target_player", "player");
        M.notifyBigJump();
        M.notifyDamage();
        // The 25-character prefix "AudioSource.PlayOneShot: " is cut so that only clip names
        // remain.
        string played = string.Join(" ", World.Log.Split('\n').Where(l => l.StartsWith("AudioSource.PlayOneShot: ")).Select(l => l.Substring(25).Trim()));
        // Police sounds are on, and police_garbled follows hey, woo and ouch but not popcone.
        Assert.Equal("hey police_garbled popcone woo police_garbled ouch police_garbled", played);
    }
}
