/*
 * Models login status in two parallel hierarchies. UserStates subclasses are UI states that carry
 * the data a screen needs: face-ID prompt choice, password, login source and language for a normal
 * login, or just source and language for an auto-login. LoginState subclasses instead tag
 * themselves with a LoginStates enum value passed up through the base constructor, so callers can
 * switch on CurrentState rather than on type.
 */
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Domain.Auth
{
    public abstract class UserStates : UiState
    {
        public sealed class UserIsLogged : UserStates
        {
            public UserIsLogged(
                UserPromptForFaceId userPromptForFaceId, 
                string password, 
                Profile.LoginFrom loginFrom, 
                Language language)
            {
                this.LoginFrom = loginFrom;
                this.UserPromptForFaceId = userPromptForFaceId;
                this.Password = password;
                this.Language = language;
            }

            public UserPromptForFaceId UserPromptForFaceId { get; }

            /// <summary>
            /// Kept as a plain string and exposed through a public getter.
            /// </summary>
            public string Password { get; }

            public Profile.LoginFrom LoginFrom { get; }

            public Language Language { get; }
        }

        public sealed class UserIsAutoLogged : UserStates
        {
            public Profile.LoginFrom LoginFrom { get; }

            public Language Language { get; }

            public UserIsAutoLogged(Profile.LoginFrom loginFrom, Language language)
            {
                this.LoginFrom = loginFrom;
                this.Language = language;
            }
        }

        public sealed class UserNotLogged : UserStates
        {
            /// <summary>
            /// No constructor input: each read builds a new English Language instance.
            /// </summary>
            public Language Language => new Language("en", "english");
        }
    }

    /// <summary>
    /// CurrentState is fixed by each subclass constructor and cannot change afterwards.
    /// </summary>
    public abstract class LoginState {
        public LoginState(LoginStates currentState) {
            CurrentState = currentState;
        }

        public LoginStates CurrentState { get; }
    }
    public sealed class Logged : LoginState
    {
        /// <summary>
        /// Only the Logged variant carries a password; the other two have no data beyond their enum
        /// tag.
        /// </summary>
        public Logged(string password) : base(LoginStates.Logged)
        {
            Password = password;
        }
        
        public string Password { get; }
    }

    public sealed class AutoLogged : LoginState
    {
        public AutoLogged()
            : base(LoginStates.AutoLogged) { }
    }

    public sealed class NotLogged : LoginState
    {
        public NotLogged()
            : base(LoginStates.NotLogged) { }
    }
}
