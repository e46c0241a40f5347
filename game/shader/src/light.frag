#ifdef GL_ES
precision mediump float;
precision mediump int;
#endif

// Sprite lighting, for EffectLight (under SpriteBatch's vertex shader) and EffectLightBasic (under
// basic.vert). pack.cs puts "#define BASIC" (useTexture in register 3) and "#define NO_LIGHT"
// (pass PassNoLight: the hit factor only) in front of this text.
// Registers: 0 = ambientLight.xyz, hitFactor; 1 = viewPos.xy, viewSize.zw;
// 2 = shadowFactor, lightFactor0, lightFactor1, lightFactor2; 3 = useTexture.
#ifdef BASIC
uniform vec4 ps_uniforms_vec4[4];
#else
uniform vec4 ps_uniforms_vec4[3];
#endif
uniform sampler2D ps_s0; // sprite texture, unit 0 (EffectLight leaves it out of the sampler table: it reads the default unit 0, where SpriteBatch binds the sprite)
uniform sampler2D ps_s1; // lightSampler0
uniform sampler2D ps_s2; // lightSampler1
uniform sampler2D ps_s3; // lightSampler2
uniform sampler2D ps_s4; // shadowSampler
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
    vec4 c = vFrontColor;
#ifdef BASIC
    if (ps_uniforms_vec4[3].x != 0.0)
#endif
    c *= texture2D(ps_s0, vTexCoord0.xy);
#ifndef NO_LIGHT
    // The light and shadow maps hold the viewport. In a render target (where the game draws)
    // gl_FragCoord counts from the top left, as the viewport does.
    vec2 p = (gl_FragCoord.xy - ps_uniforms_vec4[1].xy) / ps_uniforms_vec4[1].zw;
    vec3 light = ps_uniforms_vec4[0].xyz
        + texture2D(ps_s1, p).rgb * ps_uniforms_vec4[2].y
        + texture2D(ps_s2, p).rgb * ps_uniforms_vec4[2].z
        + texture2D(ps_s3, p).rgb * ps_uniforms_vec4[2].w;
    light *= 1.0 - clamp(texture2D(ps_s4, p).rgb * ps_uniforms_vec4[2].x, 0.0, 1.0);
    c.rgb *= light;
#endif
    // Towards white; the colour is premultiplied, so white is the alpha.
    c.rgb = mix(c.rgb, vec3(c.a), clamp(ps_uniforms_vec4[0].w, 0.0, 1.0));
    gl_FragColor = c;
}
