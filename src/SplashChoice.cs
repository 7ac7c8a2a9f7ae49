/*
 * What the splash screen ended with; None until Play or Exit is pressed.
 */
namespace TenchuSARecomp;

public enum SplashChoice {
    None = 0,
    Play = 1,
    Exit = 2,
}
