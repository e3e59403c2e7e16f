/*
 * Holds a tank's state on the XZ plane and derives its matrices and gun directions from position,
 * facing and type. GunPos3D and GetGunDir read static data that the TankMeshes constructor fills,
 * so that constructor must run first.
 */
using Microsoft.Xna.Framework;
using System;

namespace LD10Tanks
{
    public class Tank
    {
        public Vector2 pos;
        public bool fixed_pos;
        public int bullets;
        public TankType type;

        public Vector3 look_dir;
        public int fired;

        public Vector3 Pos3D
        {
            get
            {
                return new Vector3(pos.X, 0, pos.Y);
            }
        }
        public Vector3 GunPos3D
        {
            get
            {
                return new Vector3(pos.X, TankMeshes.gun_height, pos.Y);
            }
        }
        public Matrix BaseMatrix
        {
            get
            {
                return Matrix.CreateTranslation(Pos3D);
            }
        }
        public Matrix TopMatrix
        {
            get
            {
                // With the eye at the origin the look-at matrix is a pure rotation, so its
                // transpose is its inverse. It turns the model's -Z axis toward look_dir, and
                // BaseMatrix then adds the translation.
                return Matrix.Transpose(Matrix.CreateLookAt(Vector3.Zero, look_dir, Vector3.UnitY)) * BaseMatrix;
            }
        }
        public int GunCount
        {
            get
            {
                // type must stay within 0..MaxGuns-1, since it also indexes gun_dirs.
                return 1 + (int)type;
            }
        }

        public Tank()
        {
            float alpha = (float)(GameMain.random.NextDouble() * Math.PI * 2.0);
            look_dir = new Vector3((float)Math.Cos(alpha), 0, (float)Math.Sin(alpha));
        }
        public Tank(Tank src) : this()
        {
            this.pos = src.pos;
            this.fixed_pos = src.fixed_pos;
            this.bullets = src.bullets;
            this.type = src.type;
            this.look_dir = src.look_dir;
        }
        public Vector3 GetGunDir(int idx)
        {
            var m = TopMatrix;
            var gdir = TankMeshes.gun_dirs[(int)type][idx];

            // With w = 0 only the rotation applies, and dropping Y keeps the direction in the
            // ground plane.
            var gdir4 = Vector4.Transform(new Vector4(gdir, 0), m);
            return new Vector3(gdir4.X, 0, gdir4.Z);
        }
        public void Reset()
        {
            fired = 0;
        }
    }
}
