#ifdef GL_ES
precision mediump float;
precision mediump int;
#endif

// EffectDistortion, under SpriteBatch's vertex shader: the level texture (unit 0, where
// SpriteBatch binds it; left out of the sampler table, so it reads the default unit 0) is sampled
// off by the distortion map (unit 1), which holds the same viewport and is 0.5, 0.5 where nothing
// is distorted.
uniform sampler2D ps_s0;
uniform sampler2D ps_s1;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
    vec2 offset = (texture2D(ps_s1, vTexCoord0.xy).rg - 0.5) * 0.1;
    gl_FragColor = texture2D(ps_s0, vTexCoord0.xy + offset) * vFrontColor;
}
