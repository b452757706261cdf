/*
 * Tests for the laced boots. Registering the boots should clone leather leg armour, paint its leg
 * texture and drop its bump and metal maps without touching the source item, and give it an empty
 * shell renderer and an icon. Wearing them should build one shell mesh per body mesh, cut at the
 * boot's height, and turning BootShape off should leave a freshly equipped pair without one.
 * BootShell.Build should cut and offset a hand-made body the same way whatever rotation and scale
 * its renderer carries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dresses;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class BootTests
    {
        [Fact]
        public void TheBootsItem_PaintsTheLegs_ClearsTheTrousersMaps_AndHasAShellAndIcon()
        {
            // The using declaration disposes the session when the test returns, so nothing from it
            // reaches the next test.
            using var game = new Session();
            Assert.Contains("Added SkaBootsLaced: cloned from ArmorLeatherLegs, leg texture 8x8, shape: a shell round the foot, " +
                            "45 cm high, built when worn, icon rendered from the boot shape", game.Printed);
            var boots = Session.Shared("SkaBootsLaced");
            Assert.Equal("SkaBootsLaced_legs", boots.m_armorMaterial.GetTexture("_LegsTex").name);
            // The variant loses the bump and metal leg maps while ArmorLeatherLegs still has its
            // bump map, so the variant's material is a copy and not the source edited in place.
            Assert.Null(boots.m_armorMaterial.GetTexture("_LegsBumpMap"));
            Assert.Null(boots.m_armorMaterial.GetTexture("_LegsMetal"));
            Assert.NotNull(Session.Shared("ArmorLeatherLegs").m_armorMaterial.GetTexture("_LegsBumpMap"));

            var shell = ObjectDB.instance.GetItemPrefab("SkaBootsLaced").transform.Find("attach_skin").Find("boot_shell").GetComponent<SkinnedMeshRenderer>();
            Assert.Equal("SkaBootsLaced_shell", shell.sharedMaterial.name);
            Assert.Equal("SkaBootsLaced_legs", shell.sharedMaterial.GetTexture("_MainTex").name);
            // The prefab carries the renderer and material but no mesh; a mesh is only built once
            // the boots are worn.
            Assert.Null(shell.sharedMesh);
            Assert.Equal("SkaBootsLaced_icon", Assert.Single(boots.m_icons).texture.name);

            game.Play("enter Ann", "craft SkaBootsLacedBlack");
            Assert.Contains("Crafted Black Laced Boots (SkaBootsLacedBlack)", game.Printed);
        }

        [Fact]
        public void WornBoots_GetTheShellOfTheWearersBody_UntilBootShapeIsOff()
        {
            using var game = new Session();
            game.Play("enter Ann", "craft SkaBootsLaced", "craft SkaBootsLacedBlack", "equip SkaBootsLaced");
            // Worn finds the one renderer named boot_shell under the local player; Single fails
            // the test if equipping left none or more than one.
            Mesh Worn() => Player.m_localPlayer.GetComponentsInChildren<SkinnedMeshRenderer>().Single(r => r.name == "boot_shell").sharedMesh;
            var shell = Worn();
            Assert.Equal("body_bootshell", shell.name);
            // 0.45 is the 45 cm height from the registration message, and the small tolerance
            // absorbs float error at the cut.
            Assert.All(shell.vertices, v => Assert.True(v.y <= 0.45f + 1e-5f));

            // One shell for each body mesh, however many pairs are worn on it.
            game.Play("equip SkaBootsLacedBlack");
            // A second pair on the same body reuses the very same mesh object, and the build
            // message is printed only once.
            Assert.Same(shell, Worn());
            Assert.Single(game.Printed.Split('\n'), line => line.Contains("Boot shell built for body mesh body"));

            // With the setting off, the shell already on the worn boots stays, but equipping again
            // leaves the shell renderer without a mesh.
            game.Play("set General.BootShape false");
            Assert.Same(shell, Worn());
            game.Play("equip SkaBootsLaced");
            Assert.Null(Worn());
        }

        [Fact]
        public void BuildCutsTheBodyAtTheTopAndLaysTheShellOffItByTheShapesThicknesses()
        {
            // Corners 0-4 and 7 are under the top, 5, 6 and 8 over it; each uv's x names its corner.
            var positions = new[]
            {
                new Vector3(0f, 0.02f, 0f), new Vector3(0f, 0.2f, 0f), new Vector3(0f, 0.42f, 0f), new Vector3(0f, 0.02f, -0.08f),
                new Vector3(0f, 0.01f, 0.1f), new Vector3(0f, 0.6f, 0f), new Vector3(0.1f, 0.6f, 0f), new Vector3(0.1f, 0.25f, 0f),
                new Vector3(0f, 0.7f, 0f),
            };
            // Every normal points along +x except corner 4's, which points down the leg, so kept
            // corners move out along x and only corner 4 moves in y.
            var normals = positions.Select((_, i) => i == 4 ? new Vector3(0f, -1f, 0f) : new Vector3(1f, 0f, 0f)).ToArray();
            // Counting faces: 0-1-3 and 2-4-0 lie wholly under the top and are kept, 1-5-6 keeps
            // one triangle, 1-7-5 keeps a quad split into two, and 5-6-8 lies wholly over and is
            // dropped, giving five.
            int[] triangles = { 0, 1, 3, /* one corner under */ 1, 5, 6, /* two under */ 1, 7, 5, /* none */ 5, 6, 8, 2, 4, 0 };
            var shape = new BootShell.Shape();
            // Identity rotation and unit scale mean the positions are taken as they stand.
            var shell = BootShell.Build(Body(positions, normals, triangles), Quaternion.identity, Vector3.one, shape);

            var made = shell.vertices;
            var uvs = shell.uv;
            Assert.Equal(9, made.Length); // six corners kept, three cuts, the cut of 1-5 shared by both crossing triangles
            var faces = shell.triangles;
            Assert.Equal(5 * 3, faces.Length);
            // Facing is the z part of the cross product of a face's two edges from its first
            // corner, so its sign shows which way the face winds when seen along z.
            float Facing(int face) => Cross(made[faces[face * 3 + 1]] - made[faces[face * 3]], made[faces[face * 3 + 2]] - made[faces[face * 3]]).z;
            Assert.True(Facing(1) < 0f);                        // as 1, 5, 6 faces
            Assert.True(Facing(2) > 0f && Facing(3) > 0f);      // as 1, 7, 5 faces
            // The chosen heights make every cut land between whole uv values, so exactly the cut
            // vertices have a fractional uv x, and each must sit at the shape's Top.
            Assert.Equal(3, uvs.Count(uv => uv.x % 1f != 0f));
            Assert.All(made.Where((_, i) => uvs[i].x % 1f != 0f), v => Assert.Equal(shape.Top, v.y, 5));

            // Corner looks up a kept corner by its whole uv x, since Build need not keep the
            // input's vertex order.
            Vector3 Corner(int i) => made[Array.FindIndex(uvs, uv => uv.x == i)];
            // All these corners start at x 0 with a +x normal, so their x is the thickness used at
            // that spot: corner 0 at the sole (y 0.02), 1 mid-leg (0.2), 2 at the cuff (0.42), and
            // 3 at sole height but 0.08 back, which gets the heel thickness.
            Assert.Equal(shape.SoleThickness, Corner(0).x, 5);
            Assert.Equal(shape.Thickness, Corner(1).x, 5);
            Assert.Equal(shape.CuffThickness, Corner(2).x, 5);
            Assert.Equal(shape.HeelThickness, Corner(3).x, 5);
            Assert.Equal(0.01f - 0.003f, Corner(4).y, 5);      // the floor, under a normal pointing down the leg

            // The same body authored lying down at half size, stood up and doubled by its renderer, gives the same shell.
            var rotation = Quaternion.Euler(90f, 0f, 0f);
            // The lying body is each position turned back by the inverse rotation and halved.
            // Build gets that rotation and a scale of 2, and its output is turned and doubled the
            // same way, so it must match the upright result vertex for vertex.
            var lying = Body(positions.Select(p => Quaternion.Inverse(rotation) * p * 0.5f).ToArray(),
                normals.Select(n => Quaternion.Inverse(rotation) * n).ToArray(), triangles);
            var stood = BootShell.Build(lying, rotation, new Vector3(2f, 2f, 2f), shape).vertices.Select(v => rotation * v * 2f).ToArray();
            Assert.Equal(made.Length, stood.Length);
            for (int i = 0; i < made.Length; i++) Assert.True((made[i] - stood[i]).magnitude < 1e-4f);
        }

        /// <summary>
        /// Builds a one-bone skinned mesh whose uv x is each vertex's index, so a shell vertex can
        /// be traced to its corner; every vertex weighs fully on bone 0 with an identity bind pose.
        /// </summary>
        private static Mesh Body(Vector3[] positions, Vector3[] normals, int[] triangles)
        {
            var mesh = new Mesh { name = "legs" };
            mesh.SetVertices(positions.ToList());
            mesh.SetNormals(normals.ToList());
            mesh.SetUVs(0, positions.Select((_, i) => new Vector2(i, 0f)).ToList());
            mesh.SetTriangles(triangles.ToList(), 0);
            mesh.boneWeights = positions.Select(_ => new BoneWeight { weight0 = 1f }).ToArray();
            mesh.bindposes = new[] { Matrix4x4.identity };
            return mesh;
        }

        /// <summary>
        /// Right-handed cross product a × b, written out by component.
        /// </summary>
        private static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    }
}
