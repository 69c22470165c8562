// technique SpriteBatch
// The ball mirrors the table (EnvironmentTexture) around PinballPos within EnvRadius; EdgeTexture shades its rim.
#ifdef GL_ES
precision mediump float;
#endif
uniform sampler2D Texture;
uniform sampler2D EnvironmentTexture;
uniform sampler2D EdgeTexture;
uniform vec2 ViewportSize;
uniform vec2 PinballPos;
uniform float EnvRadius;
uniform float Interpolation;
uniform float ScreenWidth;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;
const float TableHeight = 2100.0; // height of Silo/Background_s, which is ScreenWidth wide
void main()
{
    vec2 uv = vTexCoord0.xy;
    vec4 ball = texture2D(Texture, uv) * vFrontColor;
    vec2 p = PinballPos - (uv - 0.5) * 2.0 * EnvRadius;
    vec4 env = texture2D(EnvironmentTexture, clamp(p / vec2(ScreenWidth, TableHeight), 0.0, 1.0));
    vec4 edge = texture2D(EdgeTexture, uv);
    vec3 c = mix(mix(ball.rgb, env.rgb, 0.6), edge.rgb, edge.a);
    gl_FragColor = mix(vec4(c, ball.a), ball, Interpolation);
}
