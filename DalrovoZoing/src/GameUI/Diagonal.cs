using System;
using Dalrovo.MediaFramework;
using Dalrovo.MediaFramework.Graphics;
using Dalrovo.Zoing.MediaTools;
using Dalrovo.Zoing.UI;


namespace Dalrovo.Zoing.GameUI
{
    
    /// <summary>
    /// A mirror across one square, from corner to opposite corner. An Ice ship freezes it for a
    /// while, so it cannot be removed; a Fire ship sets it burning, so ships pass through it until
    /// it has burnt away. The effect is kept in a CollisionEffect, as for ships, so a saved game
    /// keeps it.
    /// </summary>
    public class Diagonal : Widget
    {
        private const int FrozenFrames = 180;
        private const int BurningFrames = 60;

        private readonly IGraphicElement _graphic;
        private readonly AudioProvider _audio;
        private readonly CollisionEffect _collisionEffect;
        private bool _isPending;

        public Diagonal(Action<AnimationElement> renderer, IGraphicElement graphic, AudioProvider audio, DiagonalInfo info) :
            base(renderer)
        {
            if (graphic == null) { throw new ArgumentNullException("graphic"); }

            _graphic = graphic;
            _audio = audio;
            Position = info.Position;
            IsSoutheast = info.IsSoutheast;
            _collisionEffect = new CollisionEffect(info.CollisionEffect);

            // The graphic runs from the bottom-left to the top-right corner; a quarter turn makes
            // it run from the top-left to the bottom-right, the southeast diagonal. The unit-sized
            // graphic then spans the square.
            if (IsSoutheast) {
                _graphic.RotateTo((float)(Math.PI / 2.0));
                _graphic.SaveState();
            }
            _graphic.Position = Center;
        }

        /// <summary>
        /// The top-left corner of the diagonal's square.
        /// </summary>
        public Point Position { get; }

        public bool IsSoutheast { get; }

        private Point Center
        {
            get { return Position + new Point(0.5f, 0.5f); }
        }

        /// <summary>
        /// A drawn diagonal is pending, and shown faded, until no ship is in its square; it plays
        /// its sound when it becomes real.
        /// </summary>
        public bool IsPending
        {
            get { return _isPending; }
            set
            {
                if (_isPending && !value) {
                    _audio.Play(DefinedSample.DiagonalCreation, Center, false);
                }
                _isPending = value;
            }
        }

        /// <summary>
        /// Frozen like a Hero hit by an Ice ship: three seconds, the tint thawing as it goes.
        /// </summary>
        public bool IsFrozen
        {
            get { return _collisionEffect.State == CollisionEffectState.Frozen; }
            set
            {
                if (value && !IsFrozen) {
                    _audio.Play(DefinedSample.Freeze, Center, false);
                }
                _collisionEffect.SetEffect(value ? CollisionEffectState.Frozen : CollisionEffectState.Normal, value ? FrozenFrames : 1, true, true);
            }
        }

        /// <summary>
        /// As for ships, fire only thaws a frozen diagonal. Otherwise it burns for a second and
        /// does not return to normal, so it then counts as disappeared.
        /// </summary>
        public bool IsBurning
        {
            get { return _collisionEffect.State == CollisionEffectState.Burning; }
            set
            {
                if (value && IsFrozen) {
                    _collisionEffect.SetEffect(CollisionEffectState.Normal, 1, false, true);
                }
                else if (value && !IsBurning) {
                    _collisionEffect.SetEffect(CollisionEffectState.Burning, BurningFrames, false, false);
                    _audio.Play(DefinedSample.Burn, Center, false);
                }
            }
        }

        /// <summary>
        /// A burning diagonal no longer turns ships, and another may be drawn in its square. Once it
        /// has burnt out it counts again, so the board finds it and removes it.
        /// </summary>
        public bool CanInteract
        {
            get { return !IsBurning || HasDisappeared; }
        }

        public bool HasDisappeared
        {
            get { return IsBurning && _collisionEffect.PercentOfEffect == 1.0d; }
        }

        internal DiagonalInfo DiagonalInfo
        {
            get { return new DiagonalInfo(Position, IsSoutheast, _collisionEffect.CollisionEffectInfo); }
        }

        /// <summary>
        /// The caller drops the diagonal from the board; this only plays its sound.
        /// </summary>
        public void Remove()
        {
            _audio.Play(DefinedSample.DiagonalRemoval, Center, false);
        }

        protected override void DoTickLogic()
        {
            _collisionEffect.Tick();
        }

        public override void Render()
        {
            Color color;
            switch (_collisionEffect.State) {
                case CollisionEffectState.Frozen:
                    color = Animator.Interpolate(Constants.ColorFrozen, Color.One, 1.0d - _collisionEffect.PercentOfEffect);
                    break;
                case CollisionEffectState.Burning:
                    // Fades out while burning.
                    color = Animator.Interpolate(Constants.ColorBurning, Constants.ColorBurning * new Color(1f, 1f, 1f, 0f), _collisionEffect.PercentOfEffect);
                    break;
                default:
                    color = Color.One;
                    break;
            }
            if (IsPending) {
                color = color * new Color(1f, 1f, 1f, 0.5f);
            }

            _graphic.AdjustColor(color);
            _graphic.Animate(TicksSinceLastRender);
            _graphic.Render(Renderer);
            base.Render();
        }
    }
}
