/*
 * Drives the example game as a player would, feeding text commands through Program.run and then
 * checking scene objects, components, physics and Photon room state. Each test begins with
 * Program.start, and most go through play(), which creates a match and returns the one local
 * player. Commands like "frames N", "hold", "down", "mouse" and "click" advance or steer the
 * simulation, so each assertion depends on the frames typed before it. Tests run one at a time
 * because they share the static Program, Engine and Controls.
 */
using System.Linq;
using Com.Norvotec.BioRunner;
using Com.Norvotec.BioRunner.Example;
using Photon.Pun;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Com.Norvotec.BioRunner.Tests
{
    /// <summary>
    /// One test for each thing the game lets a player do, typed into the example as a player
    /// would, then the branches those rest on.
    /// </summary>
    public class GameTests
    {
        /// <summary>
        /// Asserts that Program.run returned null for each command in turn, so the first command
        /// answered with anything else fails the test right there.
        /// </summary>
        static void type(params string[] lines)
        {
            foreach (string line in lines)
                Assert.Null(Program.run(line));
        }

        static PlayerController play()
        {
            Program.start();
            // One frame runs before the click, unlike ConnectOnStart, where clicks typed before
            // any frame have no effect.
            type("frames 1", "click create", "frames 3");
            // Single throws unless exactly one PlayerController exists.
            return Engine.all<PlayerController>().Single();
        }

        static Vector3 velocity(PlayerController p) => p.GetComponent<Rigidbody>().velocity;

        /// <summary>
        /// Maps Euler angles from [0, 360) to signed form, so a small negative turn reads as
        /// negative; e.g. 340 becomes -20 while 20 stays 20.
        /// </summary>
        static float signed(float degrees) => degrees > 180 ? degrees - 360 : degrees;

        static string ammoText() => GameObject.Find("Ammo/AmmoCount").GetComponent<TextMeshProUGUI>().text;

        [Fact]
        public void ConnectOnStart_ButtonsDoNothingBeforeTheConnection()
        {
            Program.start();
            // After three frames the launcher is connected, yet no room exists and scene 0 is
            // still loaded, so neither click took effect.
            type("click create", "click join", "frames 3");
            Assert.True(Engine.all<Launcher>().Single()._connected);
            Assert.Null(PhotonNetwork.CurrentRoom);
            Assert.Equal(0, Engine.buildIndex);
        }

        [Fact]
        public void CreateMatch_LoadsTheLevelAndSpawnsAPlayerAndAnEnemy()
        {
            PlayerController p = play();
            Assert.Equal(1, Engine.buildIndex);
            Assert.Equal(1, PhotonNetwork.CurrentRoom.PlayerCount);
            Assert.True(p.photonView.IsMine);
            Vector3[] spawns = Engine.all<Manager>().Single().spawnPoint.Select(s => s.position).ToArray();
            Assert.Contains(p.transform.position, spawns);
            Assert.Contains(Engine.objects.Single(g => g.name == "Enemy").transform.position, spawns);
        }

        [Fact]
        public void JoinMatch_WithNoOpenRoom_CreatesOne()
        {
            Program.start();
            type("frames 1", "click join", "frames 4");
            Assert.Equal(1, Engine.buildIndex);
            Assert.Equal(1, PhotonNetwork.CurrentRoom.PlayerCount);
            Assert.Single(Engine.all<PlayerController>());
        }

        [Fact]
        public void JoinMatch_IntoARoomAnotherPlayerHolds_LoadsNoLevel()
        {
            Program.start();
            // The count of two and the name "Hosted" show that the join entered the held room
            // instead of creating one.
            type("room 1", "frames 1", "click join", "frames 4");
            Assert.Equal(0, Engine.buildIndex);
            Assert.Equal("Hosted", PhotonNetwork.CurrentRoom.Name);
            Assert.Equal(2, PhotonNetwork.CurrentRoom.PlayerCount);

            // The level arrives by scene sync; the master client has spawned the enemy already.
            type("sync 1", "frames 2");
            Assert.Single(Engine.all<PlayerController>());
            Assert.DoesNotContain(Engine.objects, g => g.name == "Enemy");
        }

        [Fact]
        public void Exit_EndsTheProgram()
        {
            Program.start();
            type("click exit", "frames 5");
            Assert.True(Engine.quit);
            Assert.Equal(0, Engine.time);
        }

        [Fact]
        public void Look_TurnsThePlayerAndPitchesTheCameraUnder85Degrees()
        {
            PlayerController p = play();
            type("mouse 30 -20", "frames 1");
            // A mouse y of -20 gives a camera pitch of +20, which the weapon copies.
            Assert.Equal(30, signed(p.transform.rotation.eulerAngles.y), 1);
            Assert.Equal(20, signed(p.povCamTransform.localRotation.eulerAngles.x), 1);
            Assert.Equal(20, signed(p.weapon.rotation.eulerAngles.x), 1);

            // 20 + 70 = 90 would pass 85, so the pitch stays at 20 rather than stopping at 85.
            type("mouse 0 -70", "frames 1");
            Assert.Equal(20, signed(p.povCamTransform.localRotation.eulerAngles.x), 1);
        }

        [Fact]
        public void Walk_MovesRelativeToFacingNoFasterOnDiagonalsAndEasesToAStop()
        {
            PlayerController p = play();
            // After a 90-degree turn, forward is +x and right is -z; W and D together give 7.07
            // per axis, which is 10 over the square root of 2, so the diagonal speed is 10.
            type("mouse 90 0", "frames 1", "hold W", "hold D", "frames 40");
            Assert.Equal(7.07f, velocity(p).x, 1);
            Assert.Equal(-7.07f, velocity(p).z, 1);
            Assert.NotEqual(new Vector3(0.3f, -0.3f, 0.5f), p.weaponParent.localPosition);

            type("up W", "up D", "frames 80");
            Assert.True(velocity(p).magnitude < 0.5f);
        }

        [Fact]
        public void Sprint_IsFasterWithAWiderView_UntilAimingStarts()
        {
            PlayerController p = play();
            type("hold W", "frames 10", "down LeftShift", "frames 40");
            // A digit count of 0 rounds both values to whole numbers, so the sprint speed must
            // round to 15 and, once aiming, to 10.
            Assert.Equal(15, velocity(p).z, 0);
            Assert.True(p.povCam.fieldOfView > 70);

            type("hold Mouse1", "frames 40");
            Assert.Equal(10, velocity(p).z, 0);
            Assert.True(p.povCam.fieldOfView < 50);
        }

        [Fact]
        public void Jump_TwiceFromTheGround_RefusesAThird()
        {
            PlayerController p = play();
            type("down Space", "frames 5");
            Assert.True(p.transform.position.y > 0);

            type("frames 20", "down Space", "frames 2");
            float second = velocity(p).y;
            Assert.True(second > 5);

            // A third press adds nothing, so the upward speed two frames later is below the second
            // jump's.
            type("down Space", "frames 2");
            Assert.True(velocity(p).y < second);

            type("frames 200");
            Assert.Equal(0, p.transform.position.y);
        }

        [Fact]
        public void Lunge_PushesAlongTheCamera_ThenTheCooldownRefusesAnother()
        {
            PlayerController p = play();
            type("down LeftControl", "frames 5");
            Assert.True(velocity(p).z > 10);

            type("frames 20");
            float settled = velocity(p).magnitude;
            // The speed has settled to 10 or less while the cooldown is still running, so this
            // press must not raise it.
            Assert.True(settled <= 10 && p._lungeCooldownTimer > 0);
            type("down LeftControl", "frames 5");
            Assert.True(velocity(p).magnitude <= settled);

            type("frames 80", "down LeftControl", "frames 5");
            Assert.True(velocity(p).z > 10);
        }

        [Fact]
        public void AimDownSight_NarrowsTheViewByTheGunsMultiplier()
        {
            PlayerController p = play();
            type("hold Mouse1", "frames 80");
            // E.g. a multiplier of 0.5 gives 30 degrees from the base 60.
            Assert.Equal(60 * p.GetComponent<Weapon>()._weaponData._adsFOVMultiplier, p.povCam.fieldOfView, 1);

            type("up Mouse1", "frames 80");
            Assert.Equal(60, p.povCam.fieldOfView, 1);
        }

        [Fact]
        public void GrappleSwing_AttachesInRangeAndLetsGo_NotOutOfRange()
        {
            PlayerController p = play();
            type("down E", "frames 1");
            SpringJoint joint = p.GetComponent<SpringJoint>();
            LineRenderer rope = p.GetComponent<LineRenderer>();
            Vector3 hit = rope.GetPosition(1);
            // The rope runs from the release point to the hit at z 11.5; the joint limits are 80
            // and 25 percent of the hit distance, e.g. 8 and 2.5 for a distance of 10.
            Assert.Equal(11.5f, hit.z, 3);
            Assert.Equal(p.releasePoint.position, rope.GetPosition(0));
            float distance = Vector3.Distance(p.transform.position, hit);
            Assert.Equal(0.8f * distance, joint.maxDistance, 1);
            Assert.Equal(0.25f * distance, joint.minDistance, 1);

            type("down E", "frames 1");
            // A Unity object converts to false once it has been destroyed.
            Assert.False(joint);
            Assert.Equal(0, rope.positionCount);

            // Facing away, nothing is in range, so no joint or rope appears.
            type("mouse 180 0", "frames 1", "down E", "frames 1");
            Assert.Null(p.GetComponent<SpringJoint>());
            Assert.Equal(0, rope.positionCount);
        }

        [Fact]
        public void Health_DamageEasesTheBarToTheHealthRatio()
        {
            play();
            // One U press eases the bar to 0.75, meaning a quarter of full health is lost.
            type("down U", "frames 60");
            Assert.Equal(0.75f, GameObject.Find("HUD/Health/HealthBar").transform.localScale.x, 2);
        }

        [Fact]
        public void Health_AtZeroOrBelowTheLevel_ANewPlayerSpawnsAndTheOldIsDestroyed()
        {
            PlayerController first = play();
            // Four presses bring health to zero; the first player is destroyed and exactly one new
            // one exists.
            type("down U", "frames 1", "down U", "frames 1", "down U", "frames 1", "down U", "frames 2");
            PlayerController second = Engine.all<PlayerController>().Single();
            Assert.False(first);
            Assert.NotSame(first, second);

            // Falling below the level at y -6 also destroys the player, and a replacement spawns.
            second.transform.position = new Vector3(0, -6, 0);
            type("frames 2");
            Assert.False(second);
            Assert.Single(Engine.all<PlayerController>());
        }

        [Fact]
        public void SpawnEnemy_AddsAnother()
        {
            play();
            type("down P", "frames 1");
            Assert.Equal(2, Engine.objects.Count(g => g.name == "Enemy"));
        }

        [Fact]
        public void AmmoHud_ShowsTheEquippedGunsRounds()
        {
            play();
            Assert.Equal("30 / 30", ammoText());
        }

        [Fact]
        public void GunMagazine_SpendsOneRoundAFire_RefusesWhenEmpty_ReloadRefills()
        {
            // canFire spends a round itself, as the HUD shows 29 after one frame.
            Gun gun = play().GetComponent<Weapon>()._weaponData;
            Assert.True(gun.canFire());
            type("frames 1");
            Assert.Equal("29 / 30", ammoText());

            // Every remaining round fires; at zero canFire refuses, and the reload shows on the
            // HUD only after a frame.
            while (gun.getAmmoCount() > 0)
                Assert.True(gun.canFire());
            Assert.False(gun.canFire());
            gun.reload();
            type("frames 1");
            Assert.Equal("30 / 30", ammoText());
        }

        [Fact]
        public void WeaponSway_TurnsAgainstTheMouse_AFifthWhenAiming_NotOnAnotherClientsCopy()
        {
            Transform model = play().GetComponentInChildren<Sway>().transform;
            // "remote" adds another client's copy; a mouse move of 2 sways the local model the
            // other way.
            type("remote", "frames 2", "mouse 2 0", "frames 1");
            float swayed = signed(model.localRotation.eulerAngles.y);
            Assert.True(swayed < 0);
            // The true argument also searches inactive children.
            Transform remote = Engine.all<PlayerController>().Single(c => !c.photonView.IsMine).GetComponentInChildren<Sway>(true).transform;
            Assert.Equal(Quaternion.identity, remote.localRotation);

            type("frames 100");
            Assert.Equal(0, signed(model.localRotation.eulerAngles.y), 1);
            type("hold Mouse1", "mouse 2 0", "frames 1");
            Assert.Equal(swayed / 5, signed(model.localRotation.eulerAngles.y), 1);
        }

        [Fact]
        public void RemoteCopies_KeepTheirCameraOffOnLayer12AndIgnoreInput()
        {
            // Destroying the local player leaves the remote copy as the only one.
            PhotonNetwork.Destroy(play().gameObject);
            // The text is blanked first so that any write by the remote copy would show in the
            // final check.
            GameObject.Find("Ammo/AmmoCount").GetComponent<TextMeshProUGUI>().text = "";
            // This input would move, damage and turn a local player; the remote copy must show
            // none of it.
            type("remote", "frames 1", "hold W", "down U", "mouse 30 0", "frames 10");
            PlayerController remote = Engine.all<PlayerController>().Single();
            Assert.Equal(12, remote.gameObject.layer);
            Assert.False(remote.cameraParent.activeSelf);
            Assert.Equal(0, remote.transform.position.z);
            Assert.Equal(0, remote.transform.rotation.eulerAngles.y);
            Assert.Equal(1, GameObject.Find("HUD/Health/HealthBar").transform.localScale.x);
            Assert.Equal("", ammoText());
        }

        [Fact]
        public void KeyBindings_ARebindingAppliesAtOnce()
        {
            PlayerController p = play();
            try
            {
                type("bind jumpKey J", "down Space", "frames 3");
                Assert.Equal(0, p.transform.position.y);
                type("down J", "frames 3");
                Assert.True(p.transform.position.y > 0);
            }
            finally
            {
                // Controls.jumpKey is static and outlives the test, so it is restored even when an
                // assertion fails.
                Controls.jumpKey = KeyCode.Space;
            }
        }
    }
}
