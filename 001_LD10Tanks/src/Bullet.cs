/*
 * Holds a bullet's position, its travel direction and the index of the tank that fired it.
 * ActiveLevel skips that tank when testing hits.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace LD10Tanks
{
    public class Bullet
    {
        public int owner_tank;
        public Vector3 pos;
        public Vector3 dir;

        public Bullet(Vector3 _pos, Vector3 _dir, int owner)
        {
            pos = _pos;
            dir = _dir;
            owner_tank = owner;
        }
    }
}
