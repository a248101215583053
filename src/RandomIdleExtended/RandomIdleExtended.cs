/*
 * Drives an animator float from an idle state: each time the looping clip wraps, it sets either a
 * random special idle index or the base index. Special idles are held back while the moving or
 * attacking bools are set, for a cooldown after either was last seen, and until a random interval
 * between the min and max cooldown has passed since the last special idle. That interval is
 * redrawn on entry and after each pick.
 */
using UnityEngine;

namespace RandomIdleExtended
{
    /// <summary>
    /// State Machine Behavior that allows you to trigger multiple idle animations randomly.
    /// </summary>
    public class RandomIdleExtended : StateMachineBehaviour
    {
        /// <summary>
        /// Random.Range with ints excludes its upper bound, so the default m_animations of 4 gives
        /// indices 0 to 3.
        /// </summary>
        [Header("Idle Animations")]
        public int m_animations = 4;
        public string m_valueName = "idle";
        
        [Header("Cooldown Between Special Idles")]
        [Tooltip("Minimum seconds between special idle animations")]
        public float m_minCooldown = 0f;
        [Tooltip("Maximum seconds between special idle animations")]
        public float m_maxCooldown = 0f;
        [Tooltip("Index of the base/neutral idle (usually 0). Set to -1 to disable.")]
        public int m_baseIdleIndex = 0;
        [Tooltip("Seconds to wait after an attack before allowing special idles")]
        public float m_attackCooldown = 5f;
        [Tooltip("Seconds to wait after stopping movement before allowing special idles")]
        public float m_movementCooldown = 2f;
        
        private float m_lastLoopTime;
        private float m_timeSinceLastSpecialIdle;
        private float m_currentCooldown;
        /// <summary>
        /// Starting far in the past lets CanPlaySpecialIdle pass at once.
        /// </summary>
        private float m_lastAttackTime = -999f;
        private float m_lastMovingTime = -999f;
        private int m_attackingHash;
        private int m_movingHash;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Cache parameter hashes
            if ((m_attackingHash == 0))
            {
                // Computed once per behaviour instance, with 0 marking the hashes as not yet set.
                m_attackingHash = Animator.StringToHash("attacking");
                m_movingHash = Animator.StringToHash("moving");
            }
            
            // Record if we're attacking
            if (animator.GetBool(m_attackingHash))
                m_lastAttackTime = Time.time;
            
            m_lastLoopTime = stateInfo.normalizedTime % 1f;
            SetBaseIdle(animator);
            
            // Float Random.Range includes both ends; with both cooldowns at 0, every wrap may pick
            // a special idle.
            m_currentCooldown = Random.Range(m_minCooldown, m_maxCooldown);
            m_timeSinceLastSpecialIdle = 0f;
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            m_timeSinceLastSpecialIdle += Time.deltaTime;
            
            // Cache these bool reads - only do them once per frame
            bool isMoving = animator.GetBool(m_movingHash);
            bool isAttacking = animator.GetBool(m_attackingHash);
            
            // Track attack/movement times
            if (isMoving) m_lastMovingTime = Time.time;
            if (isAttacking) m_lastAttackTime = Time.time;

            if (isMoving || isAttacking)
            {
                SetBaseIdle(animator);
                return;
            }

            float currentLoop = stateInfo.normalizedTime % 1f;
            // A wrap shows up as the position going backwards, for example 0.95 on the last frame
            // and 0.02 now; only that frame reaches the choice below.
            bool passedClip = (currentLoop < m_lastLoopTime);
            m_lastLoopTime = currentLoop;

            if (!passedClip)
                return;

            // Check if we can play special idles (respecting cooldowns)
            if (!CanPlaySpecialIdle())
            {
                SetBaseIdle(animator);
                return;
            }

            if (m_timeSinceLastSpecialIdle >= m_currentCooldown)
            {
                int idleIndex = GetRandomSpecialIdle();
                animator.SetFloat(m_valueName, idleIndex);
                
                m_timeSinceLastSpecialIdle = 0f;
                m_currentCooldown = Random.Range(m_minCooldown, m_maxCooldown);
            }
            else
            {
                SetBaseIdle(animator);
            }
        }
        
        /// <summary>
        /// Checks if enough time has passed since last attack/movement to allow special idles
        /// </summary>
        private bool CanPlaySpecialIdle()
        {
            // A cooldown of 0 or less turns its check off. Example: an attack cooldown of 5 with
            // the last attack at 10 s and now 13 s gives 3 < 5, so no special idle.
            if (m_attackCooldown > 0f && Time.time - m_lastAttackTime < m_attackCooldown)
                return false;
            if (m_movementCooldown > 0f && Time.time - m_lastMovingTime < m_movementCooldown)
                return false;
            return true;
        }

        private void SetBaseIdle(Animator animator)
        {
            // A negative index leaves the parameter at whatever value it last held.
            if (m_baseIdleIndex < 0)
                return;
                
            animator.SetFloat(m_valueName, m_baseIdleIndex);
        }

        /// <summary>
        /// Gets a random idle index, excluding the base idle if one is set
        /// </summary>
        private int GetRandomSpecialIdle()
        {
            // Fast path: no exclusion needed
            if (m_animations <= 1 || m_baseIdleIndex < 0 || m_baseIdleIndex >= m_animations)
                return Random.Range(0, m_animations);
            
            // Retry until an index other than the base idle is drawn
            int idleIndex;
            // Reached only with at least two indices and the base index in range, so another index
            // exists; with 4 indices and base 0, each draw succeeds with chance 3/4.
            do
            {
                idleIndex = Random.Range(0, m_animations);
            } while (idleIndex == m_baseIdleIndex);
            
            return idleIndex;
        }
    }
}
