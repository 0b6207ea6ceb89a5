/*
 * Draws a score that counts up gradually: AddScore only queues points, and each Update moves a
 * share of the queue into the displayed value. ActualScore is the displayed value plus what is
 * still queued, so it is final as soon as points are added.
 */
using GameInfrastructure;
using DrawableGameComponent = GameInfrastructure.DrawableGameComponent;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LightsUp.GameComponents
{
    public class Score : DrawableGameComponent
    {
        #region Private property, members and methods

        private IGamePage GamePage
        {
            get;
            set;
        }

        private Vector2 Position;
        private SpriteFont ScoreFont;
        private long _DisplayScore;
        private long QueuedScore;
        private Color ScoreColor = Color.White;

        #endregion

        #region Public property, members and methods

        public long ActualScore
        {
            get
            {
                return _DisplayScore + QueuedScore;
            }
        }

        public long DisplayScore
        {
            get
            {
                return _DisplayScore;
            }
            set
            {
                _DisplayScore = value;
            }
        }

        #endregion

        public Score(IGamePage gamePage, SpriteFont font, Vector2 position, long initialScore)
        {
            GamePage = gamePage;
            Position = position;
            DisplayScore = initialScore;
            ScoreFont = font;
        }

        #region Public methods

        /// <summary>
        /// Moves a twentieth of the queue per call, at least 1, regardless of elapsedTime: a queue
        /// of 500 moves 25, then 23 of the remaining 475, while a queue of 30 moves 1 per call for
        /// 30 calls.
        /// </summary>
        public override void Update(System.TimeSpan elapsedTime, System.TimeSpan totalTime)
        {
            if (QueuedScore > 0)
            {
                long delta = QueuedScore / 20;
                delta = delta > 1 ? delta : 1;
                QueuedScore -= delta;
                DisplayScore += delta;
            }

            base.Update(elapsedTime, totalTime);
        }

        public override void Draw(System.TimeSpan elapsedTime, System.TimeSpan totalTime)
        {
            GamePage.SpriteBatch.DrawString(ScoreFont, DisplayScore.ToString(), Position, ScoreColor);
            base.Draw(elapsedTime, totalTime);
        }

        /// <summary>
        /// The points reach the screen only through later Update calls.
        /// </summary>
        public void AddScore(int number)
        {
            QueuedScore += number;
        }

        #endregion
    }
}
