// technique PostProcess
// Colour correction of the whole frame: saturation and contrast lifted by CorrectionLevel (0 = unchanged).
#ifdef GL_ES
precision mediump float;
#endif
uniform sampler2D Texture;
uniform vec2 Viewport;
uniform float CorrectionLevel;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;
void main()
{
    vec4 c = texture2D(Texture, vTexCoord0.xy) * vFrontColor;
    float k = 1.0 + 0.5 * CorrectionLevel;
    vec3 s = mix(vec3(dot(c.rgb, vec3(0.299, 0.587, 0.114))), c.rgb, k);
    gl_FragColor = vec4(clamp((s - 0.5) * k + 0.5, 0.0, 1.0), c.a);
}
